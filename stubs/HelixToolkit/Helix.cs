// Stand-in for HelixToolkit.Wpf's HelixViewport3D and ModelImporter (the registry does not serve
// HelixToolkit.Wpf): a plain Viewport3D host with a headlight, a camera fitted to the content when loaded, orbiting
// by RotateGesture and zoom by the mouse wheel; and an importer that reads STL files into a GeometryModel3D.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    /// <summary>Shows its Children (Visual3Ds, e.g. ModelVisual3D) in a Viewport3D.</summary>
    [ContentProperty(nameof(Children))]
    public class HelixViewport3D : FrameworkElement
    {
        private const double DegreesPerPixel = 0.5;

        private readonly Border host;
        private readonly Viewport3D viewport;
        private readonly PerspectiveCamera camera;
        private readonly DirectionalLight headlight;
        private readonly ModelVisual3D lights;
        private Point lastMousePosition;
        private bool rotating;

        public HelixViewport3D()
        {
            camera = new PerspectiveCamera
            {
                Position = new Point3D(10, -10, 10),
                LookDirection = new Vector3D(-10, 10, -10),
                UpDirection = new Vector3D(0, 0, 1),
                FieldOfView = 45
            };
            headlight = new DirectionalLight(Colors.White, camera.LookDirection);
            var lightGroup = new Model3DGroup();
            lightGroup.Children.Add(new AmbientLight(Color.FromRgb(0x50, 0x50, 0x50)));
            lightGroup.Children.Add(headlight);
            lights = new ModelVisual3D { Content = lightGroup };

            viewport = new Viewport3D { Camera = camera, ClipToBounds = true };
            viewport.Children.Add(lights);

            // The transparent background makes the whole area take mouse input, not only the model.
            host = new Border { Background = Brushes.Transparent, Child = viewport };
            AddVisualChild(host);

            RotateGesture = new MouseGesture(MouseAction.RightClick);
            Loaded += (sender, e) => FitCamera();
        }

        /// <summary>The 3D content; the stand-in's own lights come first.</summary>
        public Visual3DCollection Children
        {
            get { return viewport.Children; }
        }

        /// <summary>The mouse gesture that starts orbiting the camera around the content.</summary>
        public InputGesture RotateGesture { get; set; }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            return host;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            host.Measure(availableSize);
            return host.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            host.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (RotateGesture != null && RotateGesture.Matches(this, e))
            {
                rotating = true;
                lastMousePosition = e.GetPosition(this);
                CaptureMouse();
                e.Handled = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!rotating)
            {
                return;
            }
            Point position = e.GetPosition(this);
            Vector delta = position - lastMousePosition;
            lastMousePosition = position;
            Orbit(-delta.X * DegreesPerPixel, -delta.Y * DegreesPerPixel);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (rotating)
            {
                rotating = false;
                ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            rotating = false;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            // The look direction reaches the target point; moving along it zooms towards the target.
            double factor = e.Delta > 0 ? 0.9 : 1 / 0.9;
            Point3D target = camera.Position + camera.LookDirection;
            camera.LookDirection *= factor;
            camera.Position = target - camera.LookDirection;
            e.Handled = true;
        }

        // Turns the camera around the target point: yaw about its up direction, pitch about its right direction.
        private void Orbit(double yawDegrees, double pitchDegrees)
        {
            Vector3D look = camera.LookDirection;
            Vector3D up = camera.UpDirection;
            Vector3D right = Vector3D.CrossProduct(look, up);
            if (right.Length < 1e-12 || up.Length < 1e-12)
            {
                return;
            }
            Point3D target = camera.Position + look;

            Matrix3D rotation = Matrix3D.Identity;
            rotation.Rotate(new Quaternion(up, yawDegrees));
            rotation.Rotate(new Quaternion(right, pitchDegrees));

            camera.LookDirection = rotation.Transform(look);
            camera.UpDirection = rotation.Transform(up);
            camera.Position = target - camera.LookDirection;
            headlight.Direction = camera.LookDirection;
        }

        // Places the camera so that the bounding sphere of the content fills the view.
        private void FitCamera()
        {
            Rect3D bounds = Rect3D.Empty;
            foreach (Visual3D child in viewport.Children)
            {
                if (child == lights)
                {
                    continue;
                }
                Rect3D childBounds = VisualTreeHelper.GetDescendantBounds(child);
                Rect3D contentBounds = VisualTreeHelper.GetContentBounds(child);
                childBounds.Union(contentBounds);
                Transform3D transform = child.Transform;
                if (!childBounds.IsEmpty && transform != null)
                {
                    childBounds = transform.TransformBounds(childBounds);
                }
                bounds.Union(childBounds);
            }
            if (bounds.IsEmpty)
            {
                return;
            }

            var center = new Point3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY / 2, bounds.Z + bounds.SizeZ / 2);
            double radius = new Vector3D(bounds.SizeX, bounds.SizeY, bounds.SizeZ).Length / 2;
            if (radius <= 0)
            {
                radius = 1;
            }
            double distance = radius / Math.Sin(camera.FieldOfView / 2 * Math.PI / 180);

            Vector3D direction = camera.LookDirection;
            direction.Normalize();
            camera.LookDirection = direction * distance;
            camera.Position = center - camera.LookDirection;
            headlight.Direction = camera.LookDirection;
        }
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
