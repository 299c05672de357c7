/*
 * Loads an STL model from a path relative to the working directory and shows it in a HelixToolkit
 * 3D viewport, and lets callers tilt it about the X axis. The constructor must run
 * InitializeComponent before loading, because the viewport and model visual come from the XAML.
 */
using HelixToolkit.Wpf;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows;
using System;


namespace Smart_Switch.UserControls
{
    /// <summary>
    /// Interaction logic for SensorIOControl.xaml
    /// </summary>
    public partial class SensorIOControl : UserControl
    {
        #region Member variables
        private const string MODEL_PATH = "3D_models\\1551GFL.stl";

        #endregion

        #region Constructor
        public SensorIOControl()
        {
            InitializeComponent();
            // If loading fails, Display3d returns null, so the model visual is left empty.
            device3D.Content = Display3d(MODEL_PATH);
        }
        #endregion

        public void setRotation(short rotation)
        {
            Vector3D axis = new Vector3D(1, 0, 0);
            Matrix3D matrix = device3D.Transform.Value;
            // The angle is in degrees and is applied on top of the existing transform, so it
            // builds up: calling with 10 twice leaves the model turned 20 degrees.
            matrix.Rotate( new Quaternion( axis, rotation ) );
            device3D.Transform = new MatrixTransform3D(matrix);
        }

        private Model3D Display3d(string modelPath)
        {
            Model3D device = null;

            try
            {
                viewPort3d.RotateGesture = new System.Windows.Input.MouseGesture(System.Windows.Input.MouseAction.LeftClick);
               
                ModelImporter import = new ModelImporter();
                device = import.Load(modelPath);
            }
            catch (Exception e)
            {
                // Errors are shown to the user instead of being rethrown, so the control still
                // constructs.
                MessageBox.Show("Exception Error : " + e.Message + "\n" + e.StackTrace);
            }

            return device;
        }
    }
}
