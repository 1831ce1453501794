/*
 * A help link with name, description and target. Open starts the link with Process.Start, and
 * IsValid accepts the item only when both name and link are non-blank.
 */
using System.Diagnostics;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Print3dManager
{
   /// <summary>
   /// A link of a driver's help menu (driver properties BP.HelpLink.*).
   /// </summary>
   public sealed class HelpMenuItemViewModel :
      ViewModelBase
   {
      public HelpMenuItemViewModel()
      {
         // Link is read when the command runs, not when it is built, so later changes to Link are
         // used.
         Open = new RelayCommand( () => Process.Start( Link ) );
      }

      public string
         Name
      {
         get;
         set;
      }

      public string
         Description
      {
         get;
         set;
      }

      public string
         Link
      {
         get;
         set;
      }

      public RelayCommand
         Open
      {
         get;
      }

      public bool
         IsValid()
      {
         return !string.IsNullOrWhiteSpace( Name ) && !string.IsNullOrWhiteSpace( Link );
      }
   }
}
