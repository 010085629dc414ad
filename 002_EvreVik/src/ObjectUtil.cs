/*
 * Copies an object shallowly by reading each instance field, public or not, of its runtime type
 * from the source and setting it on a new instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Npgsql;
using System.Reflection;

namespace EvreVik
{
    public static class ObjectUtil<T>
    {
      public static T Clone(T obj)
      {
        Type type = obj.GetType();
        FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

        // The runtime type must have a parameterless constructor.
        object clone = Activator.CreateInstance(type);

        for (int i = 0; i < fields.Length; i++)
        {
            fields[i].SetValue(clone, fields[i].GetValue(obj));
        }

        return (T)clone;
      }
    }
}
