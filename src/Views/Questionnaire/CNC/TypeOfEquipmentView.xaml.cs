/*
 * Code-behind that only builds the XAML-defined view, with no behaviour added.
 */
using System.Windows;
using System.Windows.Controls;

namespace DraleRen.Views.Questionnaire.CNC
{
    public partial class TypeOfEquipmentView
    {
        public TypeOfEquipmentView()
        {
            InitializeComponent();
        }
    }
}
