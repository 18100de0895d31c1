/*
 * Implements IProductTheme by loading theme resource dictionaries by name. For example, themename
 * "Dark" becomes the relative path Theme\Dark_Icon.xaml or Theme\Dark_Theme.xaml.
 */
using System;
using System.Windows;
using CRootGUI.Common.Helpers;
using Cubic.Wizard;

namespace ETFArbitragingWindow
{
	public class ThemeMgr : IProductTheme
    {
        public ResourceDictionary GetIconResourceDictionary(string themename)
        {
            var uri = XamlHelper.GetRelativeUri(string.Format("Theme\\{0}_Icon.xaml", themename), System.UriKind.Relative);
            // The as cast returns null when the loaded root is not a ResourceDictionary, while a
            // missing resource makes LoadComponent throw.
            return Application.LoadComponent(uri) as ResourceDictionary;
        }

        public ResourceDictionary GetThemeResourceDictionary(string themename)
        {
            var uri = XamlHelper.GetRelativeUri(string.Format("Theme\\{0}_Theme.xaml", themename), System.UriKind.Relative);
            return Application.LoadComponent(uri) as ResourceDictionary;
        }
    }
}
