/*
 * Maintains the app menus of MainContent: one method adds an entry for an app id, one removes it,
 * and a click handler sends a chosen entry back to the app list. Entries are keyed by a Tag that
 * holds the app id, so adding, removing and clicking all match on Tag.ToString(). Under the TW
 * version type, entries go to menu_apps2, otherwise to menu_apps. Adding checks both menus for
 * duplicates, while removal searches menu_apps2 only under TW. New entries are placed by their
 * position in AppItemOrder and take their icon from the matching entry in list_appListItemSmall2,
 * so that list should be filled before items are added. Every exception is caught and written to
 * the system logger rather than rethrown.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using WebModules;
using CertificateManager;
using static I4Framework.Func;

namespace APPManager {
    public partial class MainContent : UserControl {
        /// <summary>
        /// Removes at most one entry: the first MenuItem in menu_apps whose Tag text equals appid,
        /// or, failing that and only under TW, the first such entry in menu_apps2. An unknown id
        /// changes nothing.
        /// </summary>
        public void RemoveAppMenuItem(string appid)
        {
            try
            {
                // The items are copied with ToArray so the collection can be changed while
                // looping. Entries that are not MenuItems, or that have no Tag, are skipped.
                foreach (var m in menu_apps.Items.Cast<object>().ToArray())
                {
                    var mi = m as MenuItem;
                    if (mi != null && mi.Tag != null && mi.Tag.ToString() == appid)
                    {
                        menu_apps.Items.Remove(mi);
                        return;
                    }
                }

                // menu_apps2 is searched only for TW, since AddAppMenuItem puts new entries there
                // only under TW.
                if (Common.version_type == Common.VersionType.TW)
                {
                    foreach (var m in menu_apps2.Items.Cast<object>().ToArray())
                    {
                        var mi = m as MenuItem;
                        if (mi != null && mi.Tag != null && mi.Tag.ToString() == appid)
                        {
                            menu_apps2.Items.Remove(mi);
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace + " app list data = " + json_appIdList);
            }
        }
        /// <summary>
        /// Adds one clickable entry for appid unless an entry with that Tag already exists in
        /// either menu. In that case nothing changes, even if appname differs.
        /// </summary>
        public void AddAppMenuItem(string appid, string appname)
        {
            try
            {
                foreach (var m in menu_apps.Items.Cast<object>().ToArray())
                {
                    var mi = m as MenuItem;
                    if (mi != null && mi.Tag != null && mi.Tag.ToString() == appid)
                    {
                        return;
                    }
                }
                // This duplicate check on menu_apps2 runs whatever the version type.
                foreach (var m in menu_apps2.Items.Cast<object>().ToArray())
                {
                    var mi = m as MenuItem;
                    if (mi != null && mi.Tag != null && mi.Tag.ToString() == appid)
                    {
                        return;
                    }
                }
                
                MenuItem item = new MenuItem();
                item.Header = appname;
                item.Tag = appid;
                item.Click += item_Click;

                // The first list_appListItemSmall2 entry with the same appId supplies the image
                // Source, shown at 16 by 16. With no match, the entry gets no icon.
                foreach (var ali in list_appListItemSmall2)
                {
                    if (ali.appId == appid)
                    {
                        Image img = new Image();
                        img.Source = ali.image.Source;
                        img.Height = 16;
                        img.Width = 16;
                        item.Icon = img;
                        break;
                    }
                }

                // Both branches use the same placement rule. They walk the current entries in
                // order and insert the new one before the first entry that is not a tagged
                // MenuItem. They also insert it before the first tagged entry missing from
                // AppItemOrder when the new id is in it, or before the first tagged entry that
                // comes later in AppItemOrder than the new id. Otherwise they append. An id absent
                // from AppItemOrder therefore lands before the first untagged entry or at the end.
                if (Common.version_type == Common.VersionType.TW)
                {
                    if (AppItemOrder.Count > 0)
                    {
                        if (menu_apps2.Items.Count == 0)
                        {
                            menu_apps2.Items.Add(item);
                        }
                        else {
                            bool _has_add = false;
                            foreach (var m in menu_apps2.Items.Cast<object>().ToArray())
                            {
                                var mi = m as MenuItem;
                                if (mi == null || mi.Tag == null)
                                {
                                    var mi_index = menu_apps2.Items.IndexOf(m);
                                    // In this TW branch, a found position of 0 appends the item
                                    // instead of inserting it at the front. Example: AppItemOrder
                                    // is [a, b, c], menu_apps2 holds b, c, and a is added. b has
                                    // order index 1 and a has 0, so the match is at position 0 and
                                    // the result is b, c, a.
                                    if (mi_index > 0)
                                    {
                                        menu_apps2.Items.Insert(mi_index, item);
                                    }
                                    else
                                    {
                                        menu_apps2.Items.Add(item);
                                    }
                                    _has_add = true;
                                    break;
                                }
                                // IndexOf returns -1 for an id not in AppItemOrder. Because of
                                // this, an unordered new id never matches either comparison below.
                                var _index_item = AppItemOrder.IndexOf(item.Tag.ToString());
                                var _index_mi = AppItemOrder.IndexOf(mi.Tag.ToString());
                                if (_index_mi < 0 && _index_item >= 0)
                                {
                                    var i = menu_apps2.Items.IndexOf(mi);
                                    if (i > 0)
                                    {
                                        menu_apps2.Items.Insert(i, item);
                                    }
                                    else
                                    {
                                        menu_apps2.Items.Add(item);
                                    }
                                    _has_add = true;
                                    break;
                                }
                                else if (_index_item >= 0 && _index_mi >= 0)
                                {
                                    if (_index_item < _index_mi)
                                    {
                                        var i = menu_apps2.Items.IndexOf(mi);
                                        if (i > 0)
                                        {
                                            menu_apps2.Items.Insert(i, item);
                                        }
                                        else
                                        {
                                            menu_apps2.Items.Add(item);
                                        }
                                        _has_add = true;
                                        break;
                                    }
                                }
                            }

                            // This is reached when every existing entry is tagged and ordered no
                            // later than the new id. It is also reached when the new id is
                            // unordered and no untagged entry exists.
                            if (!_has_add)
                            {
                                menu_apps2.Items.Add(item);
                            }
                        }
                    }
                    else
                    {
                        // Without an AppItemOrder, entries keep the order in which they were
                        // added.
                        menu_apps2.Items.Add(item);
                    }
                }
                else
                {
                    if (AppItemOrder.Count > 0)
                    {
                        if (menu_apps.Items.Count == 0)
                        {
                            menu_apps.Items.Add(item);
                        }
                        else {
                            bool _has_add = false;
                            // Unlike the TW branch, this branch inserts directly at the found
                            // position, including 0. The same example here gives a, b, c.
                            foreach (var m in menu_apps.Items.Cast<object>().ToArray())
                            {
                                var mi = m as MenuItem;
                                if (mi == null || mi.Tag == null)
                                {
                                    var i = menu_apps.Items.IndexOf(m);
                                    menu_apps.Items.Insert(i, item);
                                    _has_add = true;
                                    break;
                                }
                                var _index_item = AppItemOrder.IndexOf(item.Tag.ToString());
                                var _index_mi = AppItemOrder.IndexOf(mi.Tag.ToString());
                                if (_index_mi < 0 && _index_item >= 0)
                                {
                                    var i = menu_apps.Items.IndexOf(mi);
                                    menu_apps.Items.Insert(i, item);
                                    _has_add = true;
                                    break;
                                }
                                else if (_index_item >= 0 && _index_mi >= 0) {
                                    if (_index_item < _index_mi) {
                                        var i = menu_apps.Items.IndexOf(mi);
                                        menu_apps.Items.Insert(i, item);
                                        _has_add = true;
                                        break;
                                    }
                                }
                            }

                            if (!_has_add)
                            {
                                menu_apps.Items.Add(item);
                            }

                        }

                    }
                    else {
                        menu_apps.Items.Add(item);
                    }

                }
            }
            catch (Exception ex) {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// This click handler is attached to every entry made by AddAppMenuItem. If the sender is
        /// not a MenuItem, reading Tag throws and the catch below logs the error.
        /// </summary>
        private void item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = sender as MenuItem;
                if (item.Tag == null)
                {
                    return;
                }
                var appid = item.Tag.ToString();

                // Whether AppInfo.xml exists in the app id's folder under AppFilesPath decides the
                // route. When it exists, the matching small list item's image handler is invoked
                // as if its image were clicked, with null event arguments.
                if (File.Exists(AppFilesPath + appid + "\\AppInfo.xml"))
                {
                    foreach (var ali in list_appListItemSmall2)
                    {
                        if (ali.appId == appid)
                        {
                            ali.image_MouseLeftButtonUp(ali.image, null);
                            break;
                        }
                    }
                }
                else
                {
                    // Otherwise the page is switched first. Then, under the condition below, the
                    // matching AppListItem in AppList.self.stackPanel2 opens its info page. If no
                    // item matches, nothing more happens.
                    ShowPage(1, 1, "", "", true);
                    // The info page is opened only when no AppListURL is stored, the version is
                    // EvviViaOEM and IsM2 is false. Otherwise only ShowPage runs.
                    if (string.IsNullOrEmpty(GetAppGlobalPermanentData("AppListURL", "", false)) && Common.version_type == Common.VersionType.EvviViaOEM && !Common.IsM2)
                    {
                        foreach (var ali in AppList.self.stackPanel2.Children)
                        {
                            var ali2 = ali as AppListItem;
                            if (ali2 != null && ali2.appId == appid)
                            {
                                ali2.GoInfoPage();
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
