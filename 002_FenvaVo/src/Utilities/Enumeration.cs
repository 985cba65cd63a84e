/*
 * Helpers that turn an enum type or value into lists of DescriptionAttribute texts, field names or
 * values by reflecting over the enum's public static fields. A non-enum type yields null rather
 * than an exception. The generic overloads only forward typeof(T), and since the struct constraint
 * also admits non-enum structs, those get null too.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

namespace FenvaVo.Utilities
{
    public static class Enumeration
    {
        public static string GetDescription(this Enum value)
        {
            // A value that matches no single field, such as a combined flags value or an undefined
            // number, has a ToString that names no field, so the plain text is returned.
            var fieldInfo = value.GetType().GetField(value.ToString());

            if(fieldInfo == null)
            {
                return value.ToString();    
            }

            var attributes = (DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
            {
                return attributes[0].Description;
            }

            return value.ToString();
        }

        public static List<string> GetDescriptionList(Type enumType)
        {
            if(!enumType.IsEnum)
            {
                return null;
            }

            var lstResult = new List<string>();
            var fieldInfo = enumType.GetFields(BindingFlags.Static | BindingFlags.Public);

            foreach(var eInfo in fieldInfo)
            {
                var attributes = (DescriptionAttribute[])eInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
                // Every field must carry a DescriptionAttribute, or indexing attributes[0] throws
                // IndexOutOfRangeException.
                lstResult.Add(attributes[0].Description);
            }

            return lstResult;
        }

        public static List<string> GetDescriptionList(Type enumType, Enum enStart, Enum enEnd)
        {
            if (!enumType.IsEnum)
                return null;

            var lstResult = new List<string>();
            var fieldInfo = enumType.GetFields(BindingFlags.Static | BindingFlags.Public);

            // The numeric values of the bounds are used as positions in the field array, so they
            // pick the intended fields only when each value equals its position, as with 0, 1, 2
            // in order.
            for (int nCount = Convert.ToInt32(enStart); nCount <= Convert.ToInt32(enEnd); nCount++)
            {
                var attributes = (DescriptionAttribute[])fieldInfo[nCount].GetCustomAttributes(typeof(DescriptionAttribute), false);
                lstResult.Add(attributes[0].Description);
            }

            return lstResult;
        }

        public static List<string> GetDescriptionList(Type enumType, int nStartIndex, int nEndIndex)
        {
            if (!enumType.IsEnum)
                return null;

            var lstResult = new List<string>();
            var fieldInfo = enumType.GetFields(BindingFlags.Static | BindingFlags.Public);
            var offset = 0;

            // A negative start is shifted so that reading begins at position 0; for example, start
            // -1 and end 2 read positions 0 to 3.
            if (nStartIndex < 0)
                offset = -nStartIndex;

            for (int nCount = nStartIndex; nCount <= nEndIndex; nCount++)
            {
                var info = fieldInfo[nCount + offset];
                // Unlike the other overloads, this one passes inherit as true and skips a field
                // without a description instead of throwing.
                var attributes = (DescriptionAttribute[])info.GetCustomAttributes(typeof(DescriptionAttribute), true);

                if (attributes.Any())
                {
                    lstResult.Add(attributes[0].Description);
                }
            }

            return lstResult;
        }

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

            var lstResult = new List<string>();
            var fieldInfo = enumType.GetFields(BindingFlags.Static | BindingFlags.Public);

            foreach (var eInfo in fieldInfo)
            {
                lstResult.Add(eInfo.Name);
            }

            return lstResult;
        }

        public static List<string> GetNameList<T>() where T : struct
        {
            return GetNameList(typeof(T));
        }

        public static List<T> GetValueList<T>() where T : struct
        {
            var type = typeof(T);

            if (!type.IsEnum)
                return null;

            var lstResult = new List<T>();
            var fieldInfo = type.GetFields(BindingFlags.Static | BindingFlags.Public);

            foreach (var eInfo in fieldInfo)
            {
                // Parses each field name back into a T, so the values come out in the same order
                // as GetNameList.
                lstResult.Add((T)Enum.Parse(type, eInfo.Name, false));
            }

            return lstResult;
        }
    }
}
