/*
 * WPF user control whose constructor loads its XAML layout. If loading throws, it writes the
 * exception's message, inner exception, source and stack trace to the Rhino command line instead
 * of rethrowing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Rhino;

namespace Octopus.ghEncog
{
    public partial class ErrorGraphUC : UserControl
    {
        public ErrorGraphUC()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // Because the exception is caught, the control is still constructed, possibly
                // without its layout.
                RhinoApp.WriteLine("Error in Opening the Dialog window: " + ex.Message);
                RhinoApp.WriteLine("InnerException: " + ex.InnerException);
                RhinoApp.WriteLine("Source: " + ex.Source);
                RhinoApp.WriteLine("StackTrace: " + ex.StackTrace);
            }
        }        
    }
}
