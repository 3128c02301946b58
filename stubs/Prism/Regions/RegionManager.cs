// Stand-in for Prism: Prism.Regions. A host control is named as a region with the attached property RegionName; each
// view type registered with that name is built through the container and shown in the host as soon as both are
// there, whichever comes first.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;

namespace Prism.Regions
{
    public interface IRegion
    {
        string Name { get; }

        /// <summary>Adds the view under the name (shown in the host) and returns the region.</summary>
        IRegion Add(object view, string viewName);

        /// <summary>The view added under the name, or null.</summary>
        object GetView(string viewName);
    }

    public interface IRegionCollection
    {
        /// <summary>The region of that name; KeyNotFoundException when no host carries it.</summary>
        IRegion this[string regionName] { get; }
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }

        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
    }

    internal class Region : IRegion
    {
        private readonly Dictionary<string, object> _named = new Dictionary<string, object>();

        internal Region(string name, DependencyObject host)
        {
            Name = name;
            Host = host;
        }

        public string Name { get; }

        internal DependencyObject Host { get; }

        public IRegion Add(object view, string viewName)
        {
            if (viewName != null)
            {
                _named[viewName] = view;
            }
            // A content host shows one view: the last one added.
            if (Host is ContentControl content)
            {
                content.Content = view;
            }
            return this;
        }

        public object GetView(string viewName) => _named.TryGetValue(viewName, out object view) ? view : null;
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        private static readonly object s_lock = new object();
        private static RegionManager s_current;

        private readonly RegionCollection _regions = new RegionCollection();
        private readonly Dictionary<string, List<Type>> _registeredViews = new Dictionary<string, List<Type>>();

        internal RegionManager()
        {
        }

        /// <summary>The program's region manager: the one the container hands out as IRegionManager.</summary>
        internal static RegionManager Current
        {
            get
            {
                lock (s_lock)
                {
                    return s_current ?? (s_current = new RegionManager());
                }
            }
        }

        public IRegionCollection Regions => _regions;

        public static string GetRegionName(DependencyObject regionTarget) => (string)regionTarget.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject regionTarget, string regionName) => regionTarget.SetValue(RegionNameProperty, regionName);

        /// <summary>The region manager that the regions under this element belong to.</summary>
        public static IRegionManager GetObservableRegionManager(DependencyObject element) => Current;

        private static void OnRegionNameChanged(DependencyObject host, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is string name && name.Length > 0)
            {
                Current.AddRegion(new Region(name, host));
            }
        }

        /// <summary>A new host of a name takes the name over (each MDI window has its own title and mask hosts of
        /// one name), and gets a new view of each type registered with the name.</summary>
        private void AddRegion(Region region)
        {
            _regions.Set(region);
            foreach (Type viewType in RegisteredViews(region.Name))
            {
                region.Add(ContainerLocator.Create(viewType), null);
            }
        }

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            lock (_registeredViews)
            {
                if (!_registeredViews.TryGetValue(regionName, out List<Type> types))
                {
                    _registeredViews[regionName] = types = new List<Type>();
                }
                types.Add(viewType);
            }
            if (_regions.TryGet(regionName, out Region region))
            {
                region.Add(ContainerLocator.Create(viewType), null);
            }
            return this;
        }

        private List<Type> RegisteredViews(string regionName)
        {
            lock (_registeredViews)
            {
                return _registeredViews.TryGetValue(regionName, out List<Type> types) ? new List<Type>(types) : new List<Type>();
            }
        }

        private sealed class RegionCollection : IRegionCollection
        {
            private readonly Dictionary<string, Region> _byName = new Dictionary<string, Region>();

            public IRegion this[string regionName]
            {
                get
                {
                    if (!TryGet(regionName, out Region region))
                    {
                        throw new KeyNotFoundException("No region named " + regionName + ".");
                    }
                    return region;
                }
            }

            internal bool TryGet(string regionName, out Region region)
            {
                lock (_byName)
                {
                    return _byName.TryGetValue(regionName, out region);
                }
            }

            internal void Set(Region region)
            {
                lock (_byName)
                {
                    _byName[region.Name] = region;
                }
            }
        }
    }
}
