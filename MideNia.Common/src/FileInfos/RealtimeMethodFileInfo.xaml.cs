namespace MideNia.Common.FileInfos;

/// <summary>
/// Interaction logic for RealtimeMethodFileInfo.xaml
/// </summary>
public partial class RealtimeMethodFileInfo
{
   /// <summary>
   /// Generated constructor; InitializeComponent loads the XAML layout.
   /// </summary>
   public RealtimeMethodFileInfo()
   {
      InitializeComponent();
   }
}
