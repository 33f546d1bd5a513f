using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using LorneDex.WS800.Common.Helper;

namespace LorneDex.WS800.Common.Utilities
{
    // Auxiliary class, used to get the text displayed in the interface of the enumeration type, and replace the original text displayed directly
    public static class EnumUtils
    {
        // Get enumeration description based on object parameters
        public static string GetEnumDescription(Enum enumObj)
        {
            var fieldInfo = enumObj.GetType().GetField(enumObj.ToString());
            object[] attribArray = fieldInfo.GetCustomAttributes(false);
            if (attribArray.Length == 0)
            {
                // Members without attributes are shown by their own name.
                return enumObj.ToString();
            }
            else
            {
                // Only the first attribute is read, and it is expected to be a
                // DescriptionAttribute.
                var attrib = attribArray[0] as DescriptionAttribute;
                return attrib.Description;
            }
        }

        // Get enumeration all description list based on enumeration type
        public static List<string> GetEnumDescriptions(Type enumType)
        {
            return GetEnumDescriptionData(enumType).Keys.ToList();
        }

        // Get the mapping relationship between enumeration description and enumeration according to the enumeration type for the conversion of the binding list
        private static Dictionary<string, System.Reflection.FieldInfo> GetEnumDescriptionData(Type enumType)
        {
            var dict = new Dictionary<string, System.Reflection.FieldInfo>();
            // GetFields on an enum also returns the instance field value__, which the else branch
            // filters out.
            foreach (var field in enumType.GetFields())
            {
                object[] attribArray = field.GetCustomAttributes(false);
                if (attribArray.Length != 0)
                {
                    var attrib = attribArray[0] as DescriptionAttribute;
                    // Keys are the localized text, so lookups must use the string as shown in the
                    // UI; two members with the same text make Add throw.
                    dict.Add(ConverterHelper.GetUIString(attrib.Description), field);
                }
                else
                {
                    // value__ is a specific mapping item in the enumeration
                    if (!field.Name.Equals("value__"))
                    {
                        dict.Add(field.Name, field);
                    }
                }
            }

            return dict;

        }

        // Get the corresponding enumeration item from the enumeration description
        public static object GetEnumFromDescription(string description, Type enumType)
        {
            System.Reflection.FieldInfo enumObj;
            
            GetEnumDescriptionData(enumType).TryGetValue(description, out enumObj);

            if (enumObj != null)
            {
                // Parsing by member name gives a boxed value of enumType.
                return Enum.Parse(enumType, enumObj.Name);
            }

            // An unknown description returns an empty string instead of an enum value, so callers
            // must check the returned type.
            return string.Empty;
        }
    }
}
