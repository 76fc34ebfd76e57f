// Stand-in for the Tablet PC ink library (Microsoft.Ink): how an Ink is saved and loaded. The
// saved form is a GIF picture of the strokes whose comment block holds the ink in a plain text
// encoding of this stand-in's own: a line for each stroke's packets, its drawing attributes and
// each extended property.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;

namespace Microsoft.Ink
{
    internal static class InkPersistence
    {
        private const string Header = "SketchML stand-in ink 1";
        private const byte ExtensionIntroducer = 0x21;
        private const byte CommentLabel = 0xFE;
        private const byte ImageSeparator = 0x2C;
        private const byte Trailer = 0x3B;
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        /// <summary>
        /// Save here always writes a GIF of the strokes, with this stub's own text form of the ink
        /// in its comment block. The real Ink.Save with no format argument writes Ink Serialized
        /// Format, and the real library can't read the text form written here.
        /// </summary>
        public static byte[] Save(Ink ink)
        {
            Strokes strokes = ink.Strokes;
            byte[] picture = DrawGif(strokes);
            byte[] text = Encoding.ASCII.GetBytes(Encode(strokes));

            // The comment goes in just before the picture's trailer.
            MemoryStream saved = new MemoryStream();
            saved.Write(picture, 0, picture.Length - 1);
            saved.WriteByte(ExtensionIntroducer);
            saved.WriteByte(CommentLabel);
            for (int i = 0; i < text.Length; i += 255)
            {
                int length = Math.Min(255, text.Length - i);
                saved.WriteByte((byte)length);
                saved.Write(text, i, length);
            }
            saved.WriteByte(0);
            saved.WriteByte(Trailer);
            return saved.ToArray();
        }

        /// <summary>
        /// Only data written by Save here can be loaded. Ink Serialized Format, and GIFs saved by
        /// the real library, reach the header check and throw ArgumentException, while the real
        /// Ink.Load reads them.
        /// </summary>
        public static void Load(Ink ink, byte[] data)
        {
            string text = ReadComment(data);
            if (text == null || !text.StartsWith(Header))
            {
                throw new ArgumentException("The data holds no ink");
            }
            Stroke stroke = null;
            foreach (string line in text.Split('\n'))
            {
                string[] fields = line.Split(' ');
                if (fields[0] == "stroke")
                {
                    stroke = ink.AddStroke(Array.ConvertAll(Split(fields[1]), s => new Guid(s)), Array.ConvertAll(Split(fields[2]), s => int.Parse(s, Invariant)), new DrawingAttributes());
                }
                else if (fields[0] == "attributes")
                {
                    DrawingAttributes da = stroke.DrawingAttributes;
                    da.Color = Color.FromArgb(int.Parse(fields[1], Invariant));
                    da.Width = float.Parse(fields[2], Invariant);
                    da.Height = float.Parse(fields[3], Invariant);
                    da.PenTip = (PenTip)Enum.Parse(typeof(PenTip), fields[4]);
                    da.RasterOperation = (RasterOperation)Enum.Parse(typeof(RasterOperation), fields[5]);
                    da.Transparency = int.Parse(fields[6], Invariant);
                    da.AntiAliased = bool.Parse(fields[7]);
                    da.FitToCurve = bool.Parse(fields[8]);
                    da.IgnorePressure = bool.Parse(fields[9]);
                }
                else if (fields[0] == "property")
                {
                    object value = (fields[2] == "String")
                        ? Encoding.UTF8.GetString(Convert.FromBase64String(fields[3]))
                        : Convert.ChangeType(fields[3], Type.GetType("System." + fields[2]), Invariant);
                    stroke.ExtendedProperties.Add(new Guid(fields[1]), value);
                }
            }
        }

        private static string Encode(Strokes strokes)
        {
            StringBuilder text = new StringBuilder(Header);
            foreach (Stroke stroke in strokes)
            {
                DrawingAttributes da = stroke.DrawingAttributes;
                text.Append("\nstroke ").Append(string.Join(",", Array.ConvertAll(stroke.PacketDescription, g => g.ToString())));
                text.Append(' ').Append(string.Join(",", Array.ConvertAll(stroke.PacketData, i => i.ToString(Invariant))));
                text.Append("\nattributes ").Append(da.Color.ToArgb().ToString(Invariant));
                text.Append(' ').Append(da.Width.ToString("R", Invariant)).Append(' ').Append(da.Height.ToString("R", Invariant));
                text.Append(' ').Append(da.PenTip).Append(' ').Append(da.RasterOperation).Append(' ').Append(da.Transparency.ToString(Invariant));
                text.Append(' ').Append(da.AntiAliased).Append(' ').Append(da.FitToCurve).Append(' ').Append(da.IgnorePressure);
                foreach (ExtendedProperty property in stroke.ExtendedProperties.ToArray())
                {
                    // Enumerations are kept as their numbers.
                    object value = (property.Data is Enum) ? Convert.ToInt32(property.Data) : property.Data;
                    string encoded;
                    if (value is string)
                    {
                        encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes((string)value));
                    }
                    else if (value is float || value is double)
                    {
                        encoded = ((IFormattable)value).ToString("R", Invariant);
                    }
                    else
                    {
                        encoded = Convert.ToString(value, Invariant);
                    }
                    text.Append("\nproperty ").Append(property.Id).Append(' ').Append(value.GetType().Name).Append(' ').Append(encoded);
                }
            }
            return text.ToString();
        }

        private static string[] Split(string list)
        {
            return (list.Length == 0) ? new string[0] : list.Split(',');
        }

        /// <summary>
        /// The strokes drawn as the Renderer draws them, on white, at 96 dpi.
        /// </summary>
        private static byte[] DrawGif(Strokes strokes)
        {
            Renderer renderer = new Renderer();
            float margin = 2;
            foreach (Stroke stroke in strokes)
            {
                margin = Math.Max(margin, renderer.ToPixels(stroke.DrawingAttributes.Width, 96));
            }
            Rectangle box = strokes.GetBoundingBox();
            float left = renderer.ToPixels(box.Left, 96) - margin;
            float top = renderer.ToPixels(box.Top, 96) - margin;
            int width = (int)Math.Ceiling(renderer.ToPixels(box.Width, 96) + 2 * margin);
            int height = (int)Math.Ceiling(renderer.ToPixels(box.Height, 96) + 2 * margin);

            using (Bitmap bitmap = new Bitmap(width, height))
            {
                bitmap.SetResolution(96, 96);
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.White);
                    graphics.TranslateTransform(-left, -top);
                    foreach (Stroke stroke in strokes)
                    {
                        renderer.Draw(graphics, stroke);
                    }
                }
                MemoryStream picture = new MemoryStream();
                bitmap.Save(picture, ImageFormat.Gif);
                return picture.ToArray();
            }
        }

        /// <summary>
        /// The text of the GIF's comment blocks, or null when the data is no GIF.
        /// </summary>
        private static string ReadComment(byte[] data)
        {
            if (data.Length < 13 || Encoding.ASCII.GetString(data, 0, 3) != "GIF")
            {
                return null;
            }
            StringBuilder comment = new StringBuilder();
            int position = 13 + ColorTableSize(data[10]);
            while (position < data.Length && data[position] != Trailer)
            {
                bool isComment = false;
                if (data[position] == ExtensionIntroducer)
                {
                    isComment = (data[position + 1] == CommentLabel);
                    position += 2;
                }
                else if (data[position] == ImageSeparator)
                {
                    position += 10 + ColorTableSize(data[position + 9]) + 1;
                }
                else
                {
                    return null;
                }
                // Data sub-blocks, each led by its length, up to an empty one.
                while (data[position] != 0)
                {
                    if (isComment)
                    {
                        comment.Append(Encoding.ASCII.GetString(data, position + 1, data[position]));
                    }
                    position += data[position] + 1;
                }
                position++;
            }
            return comment.ToString();
        }

        private static int ColorTableSize(byte flags)
        {
            return ((flags & 0x80) != 0) ? 3 * (2 << (flags & 0x07)) : 0;
        }
    }
}
