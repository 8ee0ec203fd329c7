/*
 * Gives data-contract objects property-change notification. Subscribers are kept in one delegate
 * field that is updated without locks, and NotifyPropertyChanged raises that delegate with the
 * given property name.
 */
using System.ComponentModel;
using System.Threading;
using System.Runtime.Serialization;

namespace Yandex.Disk.WP.Portable.Elements
{
   [DataContract]
   public class Notify : INotifyPropertyChanged
   {
      /// <summary>
      /// Starts as a do-nothing handler so that raising the event needs no subscriber check;
      /// outside code cannot remove this private lambda.
      /// </summary>
      private PropertyChangedEventHandler _propertyChanged = new PropertyChangedEventHandler((sender, e) =>
      {
      });
      
       public event PropertyChangedEventHandler PropertyChanged
       {
           add
           {
               PropertyChangedEventHandler handler;
               PropertyChangedEventHandler oldValue = _propertyChanged;
               do
               {
                   handler = oldValue;
                   // Stores the combined delegate only if the field still holds the value read;
                   // otherwise another thread changed it, and the loop retries with the newer
                   // value.
                   oldValue = Interlocked.CompareExchange(ref _propertyChanged, (PropertyChangedEventHandler)System.Delegate.Combine(handler, value), handler);
               }
               while (oldValue != handler);
           }
           remove
           {
               PropertyChangedEventHandler handler;
               PropertyChangedEventHandler oldValue = _propertyChanged;
               do
               {
                   handler = oldValue;
                   // Uses the same compare-and-retry loop as add, but removes the handler instead.
                   oldValue = Interlocked.CompareExchange(ref _propertyChanged, (PropertyChangedEventHandler)System.Delegate.Remove(handler, value), handler);
               }
               while (oldValue != handler);
           }
       }

      public void NotifyPropertyChanged(string propertyName)
      {
         // The field can be null if the object was built without running its field initializer,
         // for example by data contract deserialization.
         if (_propertyChanged == null)
         {
            _propertyChanged = new PropertyChangedEventHandler((sender, e) =>
               { });
         }
         _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
   }
}
