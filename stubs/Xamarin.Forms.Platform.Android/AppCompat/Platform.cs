// Stands in for Xamarin.Forms.Platform.Android.AppCompat's Platform: it shows the application's
// pages. The shown page gets Appearing and the one it covers Disappearing; every element of a shown
// page is made platform-enabled and gets the renderer registered for its type; alerts and action
// sheets stay open on the phone until answered.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Android.App;
using Xamarin.Forms.Internals;
using AContext = Android.Content.Context;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    internal sealed class Platform : IDisposable
    {
        readonly AContext context;
        readonly Application application;
        readonly HashSet<Element> attached = new HashSet<Element>();
        readonly HashSet<object> hooked = new HashSet<object>();
        readonly HashSet<NavigationPage> navigations = new HashSet<NavigationPage>();
        Page shownTop;
        Page shownLeaf;

        public Platform(AContext context, Application application)
        {
            this.context = context;
            this.application = application;
            // Alerts and action sheets go to AndroidPhone.OpenDialog here; Xamarin.Forms instead
            // builds and shows an Android AlertDialog for these messages.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, arguments) => AndroidPhone.OpenDialog(arguments));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, arguments) => AndroidPhone.OpenDialog(arguments));
            application.PropertyChanging += OnApplicationPropertyChanging;
            application.PropertyChanged += OnApplicationPropertyChanged;
            application.ModalPushed += OnNavigated;
            application.ModalPopping += OnModalPopping;
            application.ModalPopped += OnNavigated;
            Refresh();
        }

        public void Dispose()
        {
            // Dispose only undoes the subscriptions here: the renderers made by AttachOne and
            // AttachCell stay in AndroidPhone.Renderers and are not disposed, unlike
            // Xamarin.Forms, whose Platform disposes the renderers it created.
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            application.PropertyChanging -= OnApplicationPropertyChanging;
            application.PropertyChanged -= OnApplicationPropertyChanged;
            application.ModalPushed -= OnNavigated;
            application.ModalPopping -= OnModalPopping;
            application.ModalPopped -= OnNavigated;
        }

        // A page leaving the application disappears while it still belongs to it, as on Android,
        // where the platform sends Disappearing before the page is taken away.
        void OnApplicationPropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage) && shownTop == application.MainPage)
                DisappearShown();
        }

        void OnModalPopping(object sender, ModalPoppingEventArgs e)
        {
            if (e.Modal == shownTop)
                DisappearShown();
        }

        void OnPopping(object sender, NavigationRequestedEventArgs e)
        {
            if (shownLeaf != null && shownLeaf == ((NavigationPage)sender).CurrentPage)
            {
                ((IPageController)shownLeaf).SendDisappearing();
                shownLeaf = null;
            }
        }

        void DisappearShown()
        {
            if (shownLeaf != null)
                ((IPageController)shownLeaf).SendDisappearing();
            if (shownTop != null)
                ((IPageController)shownTop).SendDisappearing();
            shownLeaf = shownTop = null;
        }

        void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
                Refresh();
        }

        void OnNavigated(object sender, EventArgs e) => Refresh();

        Page TopPage => application.NavigationProxy.ModalStack.LastOrDefault() ?? application.MainPage;

        static Page Leaf(Page page)
        {
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
                page = container.CurrentPage;
            return page;
        }

        /// <summary>
        /// After any navigation: the page that was shown and is covered now disappears, the page
        /// shown now is attached and appears.
        /// </summary>
        void Refresh()
        {
            var top = TopPage;
            var leaf = top == null ? null : Leaf(top);
            if (top == shownTop && leaf == shownLeaf)
                return;
            var oldTop = shownTop;
            var oldLeaf = shownLeaf;
            shownTop = top;
            shownLeaf = leaf;
            if (oldLeaf != null && oldLeaf != leaf)
                ((IPageController)oldLeaf).SendDisappearing();
            if (oldTop != null && oldTop != top)
                ((IPageController)oldTop).SendDisappearing();
            if (top == null)
                return;
            Attach(top);
            ((IPageController)(top != oldTop ? top : leaf)).SendAppearing();
        }

        /// <summary>
        /// The back key goes to the shown page; if it doesn't handle it, the top modal page pops, or
        /// else the navigation page. False when there was nothing to pop.
        /// </summary>
        public bool HandleBackPressed()
        {
            var top = TopPage;
            if (top == null)
                return false;
            if (top.SendBackButtonPressed())
                return true;
            if (application.NavigationProxy.ModalStack.Count > 0)
            {
                application.NavigationProxy.PopModalAsync();
                return true;
            }
            if (top is NavigationPage navigation && ((INavigationPageController)navigation).StackDepth > 1)
            {
                navigation.PopAsync();
                return true;
            }
            return false;
        }

        void Attach(Element element)
        {
            if (element is VisualElement visual)
                AttachOne(visual);
            if (element is Page page && hooked.Add(page))
                page.DescendantAdded += OnDescendantAdded;
            if (element is NavigationPage navigation)
            {
                Hook(navigation);
                if (navigation.CurrentPage != null)
                    Attach(navigation.CurrentPage);
                return;
            }
            if (element is ListView list)
                AttachCells(list);
            if (element is ViewCell cell)
            {
                if (cell.View != null)
                    Attach(cell.View);
                return;
            }
            foreach (var child in element.LogicalChildren.ToArray())
                Attach(child);
        }

        /// <summary>The element is made platform-enabled and gets its registered renderer.</summary>
        void AttachOne(VisualElement element)
        {
            if (!attached.Add(element))
                return;
            element.IsPlatformEnabled = true;
            var rendererType = Registrar.Registered.GetHandlerTypeForObject(element);
            if (rendererType == null || !typeof(IVisualElementRenderer).IsAssignableFrom(rendererType))
                return;
            var renderer = (IVisualElementRenderer)Create(rendererType);
            AndroidPhone.Renderers[element] = renderer;
            renderer.SetElement(element);
            (renderer as IPlatformRenderer)?.LayoutFirst();
        }

        object Create(Type rendererType)
        {
            var withContext = rendererType.GetConstructor(new[] { typeof(AContext) });
            return withContext != null ? withContext.Invoke(new object[] { context }) : Activator.CreateInstance(rendererType);
        }

        /// <summary>A child added to a shown page is attached; pages are attached when shown.</summary>
        void OnDescendantAdded(object sender, ElementEventArgs e)
        {
            if (e.Element is Page)
                return;
            var parent = e.Element.Parent;
            while (parent != null && !(parent is Page))
                parent = parent.Parent;
            if (parent != null && attached.Contains(parent))
                Attach(e.Element);
        }

        void Hook(NavigationPage navigation)
        {
            if (!navigations.Add(navigation))
                return;
            ((INavigationPageController)navigation).PopRequested += OnPopping;
            ((INavigationPageController)navigation).PopToRootRequested += OnPopping;
            navigation.Pushed += OnNavigated;
            navigation.Popped += OnNavigated;
            navigation.PoppedToRoot += OnNavigated;
            ((INavigationPageController)navigation).InsertPageBeforeRequested += OnNavigated;
            ((INavigationPageController)navigation).RemovePageRequested += OnNavigated;
        }

        /// <summary>The list's rows: each cell gets its cell renderer, and its views are attached.</summary>
        void AttachCells(ListView list)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (hooked.Add(items))
            {
                ((INotifyCollectionChanged)items).CollectionChanged += (sender, e) => AttachCells(list);
                items.GroupedCollectionChanged += (sender, e) => AttachCells(list);
            }
            for (int i = 0; i < items.Count; i++)
            {
                if (!list.IsGroupingEnabled)
                {
                    AttachCell(items[i], list);
                    continue;
                }
                var group = items.GetGroup(i);
                AttachCell(group.HeaderContent, list);
                foreach (var cell in group)
                    AttachCell(cell, list);
            }
        }

        void AttachCell(Cell cell, ListView list)
        {
            if (cell == null || !attached.Add(cell))
                return;
            var rendererType = Registrar.Registered.GetHandlerTypeForObject(cell);
            // Each cell gets a fresh renderer with a null convertView, so no row view is reused,
            // unlike a Xamarin.Forms ListView, whose adapter passes recycled row views to GetCell.
            if (rendererType != null && typeof(CellRenderer).IsAssignableFrom(rendererType))
            {
                AndroidPhone.Renderers.TryGetValue(list, out var listRenderer);
                var parent = (listRenderer as IPlatformRenderer)?.NativeControl as global::Android.Views.ViewGroup;
                ((CellRenderer)Create(rendererType)).GetCell(cell, null, parent, context);
            }
            if (cell is ViewCell viewCell && viewCell.View != null)
                Attach(viewCell.View);
        }
    }
}
