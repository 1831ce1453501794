/*
 * Holds one driver's help submenu: its name, description and item list, as plain auto-properties
 * that raise no change notifications.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;

namespace Print3dManager
{
   public sealed class HelpSubMenuViewModel :
      ViewModelBase
   {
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

      public IEnumerable<HelpMenuItemViewModel>
         Items
      {
         get;
         set;
      }
   }
}
