/*
 * Settings user control; the constructor only builds the designer-defined controls.
 */
using System.Windows.Forms;

public sealed partial class OptionsPanel : UserControl
{
   public OptionsPanel()
   {
      InitializeComponent();
   }
}
