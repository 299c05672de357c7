// Part of the stand-in for HelixToolkit.Wpf's ModelImporter (the registry does not serve HelixToolkit.Wpf): reads
// the triangles of an ASCII or binary STL file. Kept free of WPF types; Helix.cs turns the result into a mesh.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace HelixToolkit.Wpf
{
    internal static class StlReader
    {
        private const int HeaderSize = 80;
        private const int FacetSize = 50;

        /// <summary>
        /// Returns the triangle corners as x, y, z triples, three corners per triangle, in file order.
        /// A file without facets gives an empty list.
        /// </summary>
        internal static List<double> Read(Stream stream)
        {
            byte[] data;
            using (var buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                data = buffer.ToArray();
            }
            return IsBinary(data) ? ReadBinary(data) : ReadAscii(Encoding.ASCII.GetString(data));
        }

        // Binary when the facet count in the header matches the length, or when the text does not start with
        // "solid" (some binary files also start with "solid", hence the length test first). An empty or blank
        // file counts as ASCII without facets.
        private static bool IsBinary(byte[] data)
        {
            if (data.Length >= HeaderSize + 4)
            {
                long count = BitConverter.ToUInt32(data, HeaderSize);
                if (HeaderSize + 4 + count * FacetSize == data.Length)
                {
                    return true;
                }
            }
            string start = Encoding.ASCII.GetString(data, 0, Math.Min(data.Length, 512)).TrimStart();
            return start.Length > 0 && !start.StartsWith("solid", StringComparison.OrdinalIgnoreCase);
        }

        private static List<double> ReadBinary(byte[] data)
        {
            if (data.Length < HeaderSize + 4)
            {
                throw new InvalidDataException("STL file too short for a binary header.");
            }
            long count = BitConverter.ToUInt32(data, HeaderSize);
            if (HeaderSize + 4 + count * FacetSize > data.Length)
            {
                throw new InvalidDataException($"Binary STL announces {count} facets but is only {data.Length} bytes long.");
            }

            var corners = new List<double>((int)count * 9);
            int offset = HeaderSize + 4;
            for (long i = 0; i < count; i++)
            {
                // 12 bytes normal (ignored), 3 x 12 bytes corners, 2 bytes attribute (ignored).
                for (int corner = 0; corner < 3; corner++)
                {
                    int at = offset + 12 + corner * 12;
                    corners.Add(BitConverter.ToSingle(data, at));
                    corners.Add(BitConverter.ToSingle(data, at + 4));
                    corners.Add(BitConverter.ToSingle(data, at + 8));
                }
                offset += FacetSize;
            }
            return corners;
        }

        // "solid name / facet normal n n n / outer loop / vertex x y z (x3) / endloop / endfacet / endsolid".
        private static List<double> ReadAscii(string text)
        {
            string[] tokens = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            var corners = new List<double>();
            for (int i = 0; i < tokens.Length; i++)
            {
                if (tokens[i].ToLowerInvariant() == "vertex")
                {
                    if (i + 3 >= tokens.Length)
                    {
                        throw new InvalidDataException("STL vertex with fewer than three coordinates.");
                    }
                    corners.Add(ParseNumber(tokens[i + 1]));
                    corners.Add(ParseNumber(tokens[i + 2]));
                    corners.Add(ParseNumber(tokens[i + 3]));
                    i += 3;
                }
            }
            return corners;
        }

        private static double ParseNumber(string token)
        {
            if (!double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            {
                throw new InvalidDataException($"STL coordinate '{token}' is not a number.");
            }
            return value;
        }
    }
}
