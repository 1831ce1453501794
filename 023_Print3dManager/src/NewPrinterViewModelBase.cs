using System;
using GalaSoft.MvvmLight;

namespace Print3dManager
{
   /// <summary>
   /// A printer that the add-printer window offers to add: a local printer model or a queue of another service.
   /// </summary>
   public abstract class NewPrinterViewModelBase :
      ViewModelBase
   {
      public Guid
         ModelId
      {
         get;
         protected set;
      }

      public string
         Model
      {
         get;
         protected set;
      }

      public string
         Manufacturer
      {
         get;
         protected set;
      }
   }
}
