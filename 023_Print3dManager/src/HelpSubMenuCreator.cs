/*
 * Builds one driver's help submenu from its "BP.HelpLink." properties. After the driver is
 * refreshed, two of those properties and the current UI culture set up a localization provider.
 * The remaining help properties are grouped by the text after their last dot, and each group
 * becomes one menu item whose name, description and link are localized. Only items that pass
 * IsValid reach the submenu's Items list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight;
using Zendeno;
using Print3dViewModel;

namespace Print3dManager
{
   internal static class HelpSubMenuCreator
   {
      public static HelpSubMenuViewModel
         CreateHelpSubMenuForDriver( Driver driver )
      {
         // The driver is refreshed before Properties is read, so every lookup below sees the
         // refreshed property set.
         driver.Refresh();

         var textLocalizationProvider = new TextLocalizationProvider();
         // If the property is missing or its value is not a string, the resource assembly is left
         // null. The file name below follows the same rule.
         textLocalizationProvider.ResourceAssembly =
            driver.Properties.FirstOrDefault( p => StringComparer.OrdinalIgnoreCase.Equals( p.Name,
                                                                                            "BP.HelpLink.ResourceAssembly" ) )?
                  .Value as string;
         textLocalizationProvider.ResourceFileName =
            driver.Properties.FirstOrDefault( p => StringComparer.OrdinalIgnoreCase.Equals( p.Name,
                                                                                            "BP.HelpLink.ResourceFileName" ) )?
                  .Value as string;
         textLocalizationProvider.Culture = ApplicationHelper.CurrentUICulture;
         // Path.GetExtension keys each property by its text from the last dot, ignoring case. For
         // example, "BP.HelpLink.Name.Manual" and "BP.HelpLink.Link.Manual" both land in group
         // ".Manual". The ResourceAssembly and ResourceFileName properties also match this prefix,
         // so each forms its own group, and those groups produce items built from empty strings.
         var helpProperties = driver.Properties
                                    .Where( p => p.Name.StartsWith( "BP.HelpLink.", StringComparison.OrdinalIgnoreCase ) )
                                    .GroupBy( p => Path.GetExtension( p.Name ), StringComparer.OrdinalIgnoreCase );
         var helpSubMenuViewModel = new HelpSubMenuViewModel();
         helpSubMenuViewModel.Name = driver.Name;
         helpSubMenuViewModel.Description = driver.Version;
         var items = new List<HelpMenuItemViewModel>();
         helpSubMenuViewModel.Items = items;
         foreach ( var helpProperty in helpProperties )
         {
            var item = new HelpMenuItemViewModel();
            // Within a group the first matching entry wins. A missing entry, or one whose value is
            // not a string, becomes an empty string before it is localized.
            var name =
               helpProperty.FirstOrDefault( p => p.Name.StartsWith( "BP.HelpLink.Name.",
                                                                    StringComparison.OrdinalIgnoreCase ) );
            item.Name = textLocalizationProvider.Localize( name?.Value as string ?? string.Empty );
            var description =
               helpProperty.FirstOrDefault( p => p.Name.StartsWith( "BP.HelpLink.Description.",
                                                                    StringComparison.OrdinalIgnoreCase ) );
            item.Description = textLocalizationProvider.Localize( description?.Value as string ?? string.Empty );
            var link =
               helpProperty.FirstOrDefault( p => p.Name.StartsWith( "BP.HelpLink.Link.",
                                                                    StringComparison.OrdinalIgnoreCase ) );
            item.Link = textLocalizationProvider.Localize( link?.Value as string ?? string.Empty );

            if ( item.IsValid() )
            {
               items.Add( item );
            }
         }
         return helpSubMenuViewModel;
      }
   }
}
