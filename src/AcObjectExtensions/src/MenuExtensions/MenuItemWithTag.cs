/*
 * Gives AutoCAD menu items a name and an arbitrary tag that reach click handlers, and adds such
 * items to AutoCAD context menus. Each constructor builds the event arguments once, subscribes the
 * caller's handler to OnClick and wires the base Click event to a private forwarder. The forwarder
 * raises OnClick with the stored arguments. The static helpers wrap an item in a new
 * ContextMenuExtension and register it either for one object class or as a default context menu
 * entry.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using System;

namespace AcObjectExtensions.MenuExtensions
{
    /// <summary>
    /// Erweitert die Zugriffsmöglichkeiten auf die <see cref="Autodesk.AutoCAD.Windows.MenuItem" />.
    /// </summary>
    /// <remarks>Um ein Menu zu schaffen, benutze diese Klasse, um Menuelemente zu erzeugen.</remarks>
    public class MenuItemWithTag : MenuItem
    {
        /// <summary>
        /// Die Argumente des Click-Ereignisses.
        /// </summary>
        public class MenuItemWithTagEventArgs : EventArgs
        {
            /// <summary>
            /// Der Name des Botons.
            /// </summary>
            public readonly string Name;

            /// <summary>
            /// Das Info-Tag (object).
            /// </summary>
            public readonly  object Tag;

            /// <summary>
            /// Both fields are readonly, so Name and Tag stay fixed for the life of the item.
            /// </summary>
            public MenuItemWithTagEventArgs(string _Name, object Tag)
            {
                this.Name = _Name;
                this.Tag = Tag;
            }
        }



        /// <summary>
        /// Backing delegate for OnClick; it stays null until a handler is added.
        /// </summary>
        private OnClickEvent _OnClickHandler;
        #region "Declarations"
            /// <summary>
            /// Das vom Benutzer definierte Ereignis.
            /// </summary>
            public event OnClickEvent OnClick
            {
                // Compare-and-swap loop: it builds the combined delegate from the value just read
                // and stores it only if the field still holds that value. If another thread
                // changed the field in between, the loop retries, so concurrent subscriptions are
                // not lost.
                add
                {
                    OnClickEvent onClickEvent = this._OnClickHandler;
                    OnClickEvent onClickEvent2;
                    do
                    {
                        onClickEvent2 = onClickEvent;
                        OnClickEvent value2 = (OnClickEvent)Delegate.Combine(onClickEvent2, value);
                        onClickEvent = System.Threading.Interlocked.CompareExchange(ref this._OnClickHandler, value2, onClickEvent2);
                    }
                    while (onClickEvent != onClickEvent2);
                }
                // Same retry pattern as add, using Delegate.Remove so a concurrent add or remove
                // is not overwritten.
                remove
                {
                    OnClickEvent onClickEvent = this._OnClickHandler;
                    OnClickEvent onClickEvent2;
                    do
                    {
                        onClickEvent2 = onClickEvent;
                        OnClickEvent value2 = (OnClickEvent)Delegate.Remove(onClickEvent2, value);
                        onClickEvent = System.Threading.Interlocked.CompareExchange(ref this._OnClickHandler, value2, onClickEvent2);
                    }
                    while (onClickEvent != onClickEvent2);
                }
            }
        #endregion

        /// <summary>
        /// Created once in the constructor and passed to every click, so all handlers receive the
        /// same Name and Tag instance.
        /// </summary>
        MenuItemWithTagEventArgs _cea;
        #region "Delegates"
            /// <summary>
            /// Der Eventhandler für den vom Benutzer definierten Click-Aufruf.
            /// </summary>
            public delegate void OnClickEvent(object sender, MenuItemWithTagEventArgs e);
        #endregion



        /// <summary>
        /// Creates a standalone item; it must be added to a menu or passed to
        /// MenuExtensions.ContextMenuInsert to appear.
        /// </summary>
        public MenuItemWithTag(string _Name, object _Tag, OnClickEvent _Event)
        :base (_Name)
        {
            _cea = new MenuItemWithTagEventArgs(_Name, _Tag);
            this.OnClick += _Event;
            this.Click += new EventHandler(iAcContextMenu_Click);
        }

        /// <summary>
        /// Same as the standalone constructor, but the item also adds itself to the owner's
        /// submenu.
        /// </summary>
        public MenuItemWithTag(MenuItem _Owner, string _Name, object _Tag, OnClickEvent _Event)
            :base(_Name)
        {
            _cea = new MenuItemWithTagEventArgs(_Name, _Tag);
            this.OnClick += _Event;            
            _Owner.MenuItems.Add(this);
            this.Click += new EventHandler(iAcContextMenu_Click);
        }
        #region "Events"
            /// <summary>
            /// Translates the base Click into OnClick. The sender is forwarded unchanged and the
            /// stored arguments replace the plain EventArgs.
            /// </summary>
            private void iAcContextMenu_Click(object sender, EventArgs e)
            {
                this._OnClickHandler(sender, _cea);
            }
        #endregion
    }







    static class MenuExtensions
    {
        /// <summary>
        /// Each call creates a separate ContextMenuExtension holding only this item and registers
        /// it for objects of the given runtime class.
        /// </summary>
        internal static void ContextMenuInsert(MenuItem _mnuItem, RXClass _AddToItemType)
        {
            ContextMenuExtension ex = new ContextMenuExtension();
            ex.MenuItems.Add(_mnuItem);
            Application.AddObjectContextMenuExtension(_AddToItemType, ex);
        }


        /// <summary>
        /// Like the other overload, but the extension goes into the default context menu instead of
        /// an object-specific one.
        /// </summary>
        internal static void ContextMenuInsert(MenuItem _mnuItem)
        {
            ContextMenuExtension ex = new ContextMenuExtension();
            ex.MenuItems.Add(_mnuItem);
            Application.AddDefaultContextMenuExtension(ex);
        }
    }
}
