using System.Windows;
using System.Windows.Controls;

namespace Octopus.ghSharpNeatLib
{
    /// <summary>
    /// Interaction logic for FitnessGraphUC.xaml
    /// </summary>
    public partial class FitnessGraphUC : UserControl
    {
        /// <summary>
        /// Partial class; the canvas field comes from the XAML markup, exposed as internal.
        /// </summary>
        public FitnessGraphUC()
        {
            // Must run first; until it does, FitnessGraphCanvas is null.
            InitializeComponent();
        }
    }
}
