// Stand-in for HelixToolkit.Wpf's HelixViewport3D and ModelImporter (the registry does not serve
// HelixToolkit.Wpf): the viewport is a plain Viewport3D with a camera and a light (a renderer is not rebuilt);
// the importer reads STL files into a GeometryModel3D.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    /// <summary>Shows its Children (Visual3Ds, e.g. ModelVisual3D) from a fixed camera.</summary>
    public class HelixViewport3D : Viewport3D
    {
        public HelixViewport3D()
        {
            Camera = new PerspectiveCamera(new Point3D(100, -100, 100), new Vector3D(-1, 1, -1), new Vector3D(0, 0, 1), 45);
            Children.Add(new ModelVisual3D { Content = new DirectionalLight(Colors.White, new Vector3D(-1, 1, -1)) });
        }

        /// <summary>The mouse gesture that rotates the view (kept; the stand-in does not rotate).</summary>
        public InputGesture RotateGesture { get; set; }
    }

    /// <summary>Reads 3D model files; the stand-in knows STL (ASCII and binary).</summary>
    public class ModelImporter
    {
        /// <summary>Reads the file into a GeometryModel3D with one MeshGeometry3D (empty if the file has no facets).</summary>
        public Model3D Load(string path)
        {
            if (!string.Equals(Path.GetExtension(path), ".stl", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException($"The stand-in ModelImporter reads only STL files, not '{path}'.");
            }

            List<double> corners;
            using (FileStream stream = File.OpenRead(path))
            {
                corners = StlReader.Read(stream);
            }

            var mesh = new MeshGeometry3D();
            var positions = new Point3DCollection(corners.Count / 3);
            var indices = new Int32Collection(corners.Count / 3);
            for (int i = 0; i + 2 < corners.Count; i += 3)
            {
                indices.Add(positions.Count);
                positions.Add(new Point3D(corners[i], corners[i + 1], corners[i + 2]));
            }
            mesh.Positions = positions;
            mesh.TriangleIndices = indices;

            var material = new DiffuseMaterial(new SolidColorBrush(Color.FromRgb(0x9E, 0xA7, 0xB0)));
            var model = new GeometryModel3D(mesh, material) { BackMaterial = material };
            model.Freeze();
            return model;
        }
    }
}
