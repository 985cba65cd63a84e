/*
 * Reads enum metadata through reflection: the description of one value, and lists of the
 * descriptions or names of an enum's public static fields, whole or by range, plus the values
 * themselves. Every list method returns null when the type is not an enum. The generic forms pass
 * typeof(T) to the Type overloads.
 */
using System;
using System.Collections.Generic;
using FenvaVo.Utilities;

namespace IxvaBex.Utilities
{
    public static class Enumeration
    {
        public static string GetDescription(Enum value)
        {
            // The field is found by the value's name, so the value must match a declared member.
            System.Reflection.FieldInfo fi = value.GetType().GetField(value.ToString());
            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            // Without a DescriptionAttribute the member name is returned instead.
            if (attributes != null && attributes.Length > 0)
                return attributes[0].Description;
            else
                return value.ToString();
        }

        public static List<string> GetDescriptionList(Type enumType)
        {
            if (!enumType.IsEnum)
                return null;

            List<string> aStrings = new List<string>();

            // Public static fields are the enum's members; the instance value field is left out.
            System.Reflection.FieldInfo[] fields = enumType.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);

            foreach (System.Reflection.FieldInfo f in fields)
            {
                DescriptionAttribute[] attributes = (DescriptionAttribute[])f.GetCustomAttributes(typeof(DescriptionAttribute), false);
                // Unlike GetDescription, the list methods need a DescriptionAttribute on every
                // field they read.
                aStrings.Add(attributes[0].Description);
            }
            return aStrings;
        }

        public static List<string> GetDescriptionList(Type enumType, Enum enStart, Enum enEnd)
        {
            if (!enumType.IsEnum)
                return null;

            List<string> aStrings = new List<string>();

            System.Reflection.FieldInfo[] fields = enumType.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);

            int x = 0;
            // The bounds are enum values used directly as field positions. This only works when
            // member values match their declared positions: with values 0 to 3, start 1 and end 2
            // read fields 1 and 2.
            for (x = Convert.ToInt32(enStart); x <= Convert.ToInt32(enEnd); x++)
            {
                DescriptionAttribute[] attributes = (DescriptionAttribute[])fields[x].GetCustomAttributes(typeof(DescriptionAttribute), false);
                aStrings.Add(attributes[0].Description);
            }
            return aStrings;
        }

        public static List<string> GetDescriptionList(Type enumType, int nStartIndex, int nEndIndex)
        {
            if (!enumType.IsEnum)
                return null;

            List<string> aStrings = new List<string>();

            System.Reflection.FieldInfo[] fields = enumType.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);

            int nOffset = 0;
            // A negative start shifts every index so that it lands on field 0: start -2 and end 1
            // give offset 2 and read fields 0 through 3. A non-negative start is used directly as
            // an index.
            if(nStartIndex < 0)
                nOffset = -nStartIndex;

            for (int x = nStartIndex; x <= nEndIndex; x++)
            {
                DescriptionAttribute[] attributes = (DescriptionAttribute[])fields[x + nOffset].GetCustomAttributes(typeof(DescriptionAttribute), false);
                aStrings.Add(attributes[0].Description);
            }
            return aStrings;
        }        

        /// <summary>
        /// The struct constraint admits non-enum types, which get null.
        /// </summary>
        public static List<string> GetDescriptionList<T>() where T : struct
        {
            return GetDescriptionList(typeof(T));
        }

        public static List<string> GetDescriptionList<T>(Enum enStart, Enum enEnd) where T : struct
        {
            return GetDescriptionList(typeof(T), enStart, enEnd);
        }

        public static List<string> GetDescriptionList<T>(int nStartIndex, int nEndIndex) where T : struct
        {
            return GetDescriptionList(typeof(T), nStartIndex, nEndIndex);
        }

        public static List<string> GetNameList(Type enumType)
        {
            if (!enumType.IsEnum)
                return null;

            List<string> aStrings = new List<string>();

            System.Reflection.FieldInfo[] fields = enumType.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);

            foreach (System.Reflection.FieldInfo f in fields)
            {
                aStrings.Add(f.Name);
            }
            return aStrings;
        }

        public static List<string> GetNameList<T>() where T : struct
        {
            return GetNameList(typeof(T));
        }

        public static List<T> GetValueList<T>() where T : struct
        {
            Type enumType = typeof(T);

            if (!enumType.IsEnum)
                return null;

            List<T> aValues = new List<T>();

            System.Reflection.FieldInfo[] fields = enumType.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);

            foreach (System.Reflection.FieldInfo f in fields)
            {
                // Parsing each field name, case-sensitively, turns it back into a value of T.
                aValues.Add((T)Enum.Parse(enumType, f.Name, false));
            }
            return aValues;
        }
    }
}
