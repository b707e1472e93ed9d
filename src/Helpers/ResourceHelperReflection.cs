/*
 * Reads the display name of an object's type, or of one of its properties, from its
 * DisplayAttribute. GetName resolves a localized value through the attribute's ResourceType when
 * one is set. If it throws InvalidOperationException or returns empty, the raw Name is returned.
 * The named property and the attribute must both exist.
 */
using Briraria.Delo.Platform.Storage.Model.Helpers;
using Briraria.Platform.AppSettings.Properties;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Briraria.Delo.Platform.Storage.Helpers
{
    internal static class ResourceHelperReflection
    {
        public static string GetResource(object obj, string columnName = null)
        {
            Type type = obj.GetType();
            DisplayAttribute displayAttribute;
            if (columnName != null)
            {
                displayAttribute = (DisplayAttribute)type.GetProperty(columnName).GetCustomAttributes(typeof(DisplayAttribute), false)?.FirstOrDefault();
            }
            else
            {
                displayAttribute = (DisplayAttribute)type.GetCustomAttributes(typeof(DisplayAttribute), false)?.FirstOrDefault();
            }
            try
            {
                // GetName throws InvalidOperationException when ResourceType has no matching
                // public static string property; catching it lets the code fall back to Name.
                var name = displayAttribute.GetName();
                if (!string.IsNullOrEmpty(name))
                {
                    return name;
                }
            }
            catch (InvalidOperationException)
            {
            }
            return displayAttribute.Name;
        }
    }
}
