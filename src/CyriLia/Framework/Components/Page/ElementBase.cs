/*
 * Abstract base for page elements that form a tree. Each element owns the views it creates, the
 * views it references, its sub-elements and its actions, and keeps only a weak link to its parent.
 * The constructor calls the virtual CreateViews, so subclasses build their views during base
 * construction. LoadContent loads this element and then its children one at a time, Prepare runs
 * the children concurrently, and Focus passes either a flag or a rectangle, clipped into each
 * child's coordinates, down the tree. Dispose tears everything down and then calls the
 * Dispose(bool) hook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Manager.RichPacks.SubElements;

namespace CyriLia.Framework.Components.Page
{
    public abstract class ElementBase : IElementBase
    {

        /// <summary>
        /// A weak reference keeps a child from holding its parent alive; parents hold their
        /// children strongly through ListSubElements.
        /// </summary>
        private WeakReference<IElementBase> weakParent = null;
        private ICoreRect elementRect = null;
        private bool disposed;
        private IPageViewStatusDownload statusDownload;

        public IPageRenderView PageRender { get; set; }

        public List<ICoreView> ListViews { get; private set; }
        public List<ICoreView> ListViewsRef { get; private set; }
        public List<IElementBase> ListSubElements { get; private set; }
        public List<IElementAction> ElementActions { get; private set; }

        public virtual ISub ElementInfo { get; set; }

        public IElementBase ParentElement {
            get
            {
                IElementBase rt = null;
                // Yields null when no parent was ever set or when the parent has already been
                // collected.
                weakParent?.TryGetTarget(out rt);
                return rt;
            }
            set
            {
                weakParent = new WeakReference<IElementBase>(value);
            }
        }

        public bool ElementWithFocus { get; set; }

        public virtual ICoreRect ElementRect
        {
            get
            {
                // A rect set through the setter takes priority over the view's own rect; with
                // neither present the getter returns null.
                if (elementRect != null) return elementRect;
                return View?.Rect;
            }
            set
            {
                // The value is written to the view and also cached, so setting null later makes
                // the getter fall back to View.Rect.
                if (View != null)
                    View.Rect = value;
                elementRect = value;
            }
        }

        public bool AcceptSubElement { get; set; }
        public Task<bool> LoadCompleted { get; private set; }

        public virtual ICoreView View { get; }


        protected ElementBase()
        {
            ListViews = new List<ICoreView>();
            ListViewsRef = new List<ICoreView>();
            ListSubElements = new List<IElementBase>();
            ElementActions = new List<IElementAction>();

            AcceptSubElement = true;
            // CreateViews is virtual and runs from the base constructor, so an override executes
            // before the derived constructor body. It can use derived field initializers, but not
            // values assigned in that body.
            InitViews();
        }

        public void Dispose()
        {
            if (disposed) return;
            // Once set, the flag makes CreateView, AddSubElement, AddViewReference, LoadContent
            // and Focus return early.
            disposed = true;
            ElementInfo = null;
            PageRender = null;


            // Children are disposed before the lists are cleared. The Dispose(bool) hook runs
            // last, after the shared collections are emptied.
            foreach (var action in ElementActions)
                action.Dispose();

            foreach (var subelements in ListSubElements)
                subelements.Dispose();

            foreach (var view in ListViews)
                view.Dispose();

            foreach (var view in ListViewsRef)
                view.Dispose();

            ElementActions.Clear();
            ListSubElements.Clear();
            ListViews.Clear();
            ListViewsRef.Clear();

            Dispose(true);
        }

        public virtual void Dispose(bool disposing)
        {
        }

        private void InitViews()
        {
            CreateViews();
        }

        public virtual void CreateViews()
        {
            
        }

        public T CreateView<T>(bool waitingInitialize = true) where T:class, ICoreView
        {
            if (disposed) return null;

            T rt = Mvx.Resolve<T>();

            // Both lists are disposed with the element, so the element owns the view either way;
            // the flag only chooses which list records it.
            if (waitingInitialize) ListViews.Add(rt);
            else ListViewsRef.Add(rt);
            return rt;

        }

        public async Task<bool> AddSubElement(IElementBase element)
        {
            // Nothing is added, and the result is false, when this element is disposed, refuses
            // sub-elements, gets a null element or has no view of its own. A child without a view
            // is still tracked and parented but is not attached visually.
            if (disposed) return false;
            if (!AcceptSubElement) return false;
            if (element == null) return false;
            if (View == null) return false;

            ListSubElements.Add(element);
            element.ParentElement = this;
            if (element.View != null)
                View.AddSubView(element.View);

            // Completes synchronously with true once the checks pass.
            return await Task.FromResult(true);
        }

        public async Task<bool> AddViewReference(ICoreView view)
        {
            if (disposed) return false;
            if (!AcceptSubElement) return false;
            if (View == null) return false;

            // A null view passes the checks, changes nothing and still returns true.
            if (view != null) ListViewsRef.Add(view);
            if (view != null)
                View.AddSubView(view);

            return await Task.FromResult(true);
        }

        public Task<bool> RemoveViewReference(ICoreView view)
        {
            // The view is detached but not disposed. After removal this element's Dispose no
            // longer releases it, so ownership returns to the caller.
            ListViewsRef.Remove(view);
            View.RemoveSubView(view);
            return Task.FromResult(true);
        }

        public async Task LoadContent()
        {

            if (disposed) return;
            await InternalLoadContent();
      

            // Checked again because the element may have been disposed while InternalLoadContent
            // was awaited.
            if (disposed) return;

            // The snapshot lets children be added while earlier ones load without breaking
            // enumeration. Children load strictly one after another, in insertion order.
            var list = ListSubElements.ToList();
            foreach (var item in list)
                await item.LoadContent();
        }

        internal virtual Task InternalLoadContent()
        {
          // The default loads nothing; subclasses such as ElementImage override it.
          return Task.FromResult(0);
        }

        public async Task Prepare()
        {
            List<Task> tasks = new List<Task>();
            // Every child's Prepare starts at once and all are awaited together; this element does
            // no preparation of its own. After ConfigureAwait(false), the continuation may run off
            // the calling thread.
            foreach (var item in ListSubElements.ToList())
                tasks.Add(item.Prepare());

            await Task.WhenAll(tasks.ToArray()).ConfigureAwait(false);
        }

        public IElementAction CreateAction(ActionType type = ActionType.DoubleTap, string name = null)
        {
            var action = Mvx.Resolve<IElementAction>();
            action.Element = this;
            action.Type = type;
            action.Name = name;
            // Recording the action here ties its lifetime to this element, which disposes it in
            // Dispose.
            ElementActions.Add(action);
            return action;
        }

        public virtual List<IElementAction> Actions(ActionType type)
        {
            var list = new List<IElementAction>();
            // Only direct children's actions of the given type are collected; this element's own
            // actions and grandchildren's actions are left out.
            ListSubElements.ForEach(elem =>
            {
                list.AddRange(elem.ElementActions.Where(action => action.Type == type));
            });
            return list;
        }

        public virtual void Focus(bool status)
        {
            // Returning when the state is unchanged stops a repeated call from propagating to the
            // children again.
            if (disposed || ElementWithFocus == status) return;
            ElementWithFocus = status;

       
            foreach (var item in ListSubElements.ToList())
                item.Focus(status);
        }
        public virtual void Focus(ICoreRect focusRect)
        {
            if (disposed) return;

            ListSubElements.ForEach(@base =>
            {
                if (@base.View == null) return;
                ICoreRect r = @base.View.Rect;

                // Children whose rect does not overlap the focus rect are skipped; touching edges
                // count as no overlap.
                if (focusRect.X >= r.X + r.Width ||
                    focusRect.X + focusRect.Width <= r.X ||
                    focusRect.Y >= r.Y + r.Height ||
                    focusRect.Y + focusRect.Height <= r.Y)
                    return;

                // Working on a copy keeps the clipping done for one child from altering focusRect
                // for the next.
                ICoreRect focusSubRect = CoreRect.Copy(focusRect);

                // Converts to child-local coordinates and trims the part before the child's left
                // edge. Example: focus X=50 Width=100 and child X=80 Width=40 give dx=30, X=0 and
                // Width=70; the clamp below then limits Width to 40.
                if (focusSubRect.X < r.X)
                {
                    var dx = r.X - focusSubRect.X;
                    focusSubRect.X = 0;
                    focusSubRect.Width -= dx;
                }
                else
                    focusSubRect.X = focusSubRect.X - r.X;

                if (focusSubRect.Y < r.Y)
                {
                    var dy = r.Y - focusSubRect.Y;
                    focusSubRect.Y = 0;
                    focusSubRect.Height -= dy;
                }
                else
                    focusSubRect.Y = focusSubRect.Y - r.Y;

                // Clamps the size so it never extends past the child's right or bottom edge and
                // never goes below zero.
                focusSubRect.Width = Math.Max(0, Math.Min(focusSubRect.Width, r.Width - focusSubRect.X));
                focusSubRect.Height = Math.Max(0, Math.Min(focusSubRect.Height, r.Height - focusSubRect.Y));

                // The recursion only descends when a non-empty area remains.
                if (!focusSubRect.Equals(CoreRect.Zero) && focusSubRect.Width > 0 && focusSubRect.Height > 0)
                    @base.Focus(focusSubRect);
            });

        }

        public async Task<bool> ShowDownloadProgress(string token,string customInitMessage = null)
        {
            // The status view is resolved on the first call and reused until
            // RemoveDownloadProgress clears it.
            if (statusDownload == null) statusDownload = Mvx.Resolve<IPageViewStatusDownload>();
            bool status = await statusDownload.Setup(View,token);
            // The view is shown only when Setup succeeds, and the result is Setup's result.
            if (status) await statusDownload.Show();
            return status;
        }

        public async Task<bool> RemoveDownloadProgress()
        {
            if (statusDownload == null) return true;
            var refview = statusDownload;
            // The field is cleared before Hidden is awaited, so a second call made meanwhile
            // returns true at once instead of hiding the same view again.
            statusDownload = null;
            await refview.Hidden();
            refview?.Dispose();

            return true;
        }

    }
}
