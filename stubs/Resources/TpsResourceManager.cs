// Stand-in for the pendant's resource service: texts from the table texts.txt (embedded), else
// the id; a blank placeholder for each image, as the pendant's art is not here.
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace DRAVEVIO.Robotics.Tps.Resources
{
    public class TpsResourceManager
    {
        static Dictionary<string, string> _texts;

        public TpsResourceManager()
        {
            if (_texts == null)
            {
                Dictionary<string, string> texts = new Dictionary<string, string>();
                using (Stream table = typeof(TpsResourceManager).Assembly.GetManifestResourceStream("texts.txt"))
                using (StreamReader reader = new StreamReader(table))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        int split = line.IndexOf('=');
                        if (split > 0)
                        {
                            texts[line.Substring(0, split)] = line.Substring(split + 1);
                        }
                    }
                }
                _texts = texts;
            }
        }

        public string GetString(string id)
        {
            string text;
            return _texts.TryGetValue(id, out text) ? text : id;
        }

        public Image GetImage(string name)
        {
            return new Bitmap(16, 16);
        }
    }

    /// <summary>Text id type of the pendant's resource service.</summary>
    public class TextId
    {
    }
}
