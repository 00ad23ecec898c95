using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ACT12Addin;
using Xunit;

// LogOn and Initialize pump window messages while they wait: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ACT12Addin.Tests
{
    /// <summary>A fresh copy of the sample database from stubs/, in a temp folder of its own, and the add-in.</summary>
    public class SampleDatabase : IDisposable
    {
        protected readonly WorldCard card = new WorldCard();
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "ACT12Addin.Tests", Guid.NewGuid().ToString("N"));
        public readonly string Pad;

        public SampleDatabase()
        {
            string sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sample");
            foreach (string file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                string copy = Folder + file.Substring(sample.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            Pad = Path.Combine(Folder, "Demo.pad");
        }

        public string Layouts { get { return Path.Combine(Folder, "Layouts"); } }

        /// <summary>A JPEG of the given size in the database's folder.</summary>
        public string Picture(string name, int width, int height)
        {
            string path = Path.Combine(Folder, name + ".jpg");
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.SteelBlue);
                }
                bitmap.Save(path, ImageFormat.Jpeg);
            }
            return path;
        }

        protected ACT9MSG_ErrorCode ErrorCode()
        {
            int code = -1;
            card.GetErrorCode(ref code);
            return (ACT9MSG_ErrorCode)code;
        }

        public void Dispose()
        {
            card.LogOff();
            Directory.Delete(Folder, true);
        }
    }
}
