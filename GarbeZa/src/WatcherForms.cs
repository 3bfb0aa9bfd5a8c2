/*
 * Holds alerts that the watcher raises when a watched page changes, until something takes them.
 * AddToast and PeakToast both lock the shared list, so adds and removals from different threads
 * are serialised.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using mshtml;

using FavCommonData;
using FavDataSyncronizer;
using FavNativeCallsHelper;
using BelreRo;

namespace GarbeZa
{
    public class ToastingList
    {
        /// <summary>
        /// Shared by every caller; read and changed only under its own lock.
        /// </summary>
        public static List<ToastData> Toasts = new List<ToastData>();

        public ToastingList()
        {

        }

        public static void AddToast( string Title, string Address )
        {
            ToastData TD = new ToastData( Title, Address );
            lock( Toasts )
            {
                Toasts.Add( TD );
            }
        }

        /// <summary>
        /// Takes the oldest toast first, or returns null when the queue is empty.
        /// </summary>
        public static ToastData PeakToast()
        {
            // The check, the read and the removal are one step, so two callers never get the
            // same toast.
            lock( Toasts )
            {
                if( Toasts.Count > 0 )
                {
                    ToastData TD = Toasts[ 0 ];
                    Toasts.RemoveAt( 0 );
                    return TD;
                }
            }
            return null;
        }

    }

    public class ToastData
    {
        public string Title;
        public string Address;

        public ToastData( string TitleParm, string AddressParm )
        {
            Title = TitleParm;
            Address = AddressParm;
        }
    }

}
