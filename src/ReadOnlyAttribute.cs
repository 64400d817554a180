/*
 * Authors' library: marks a serialized field as shown but not editable in the inspector. It only
 * decorates fields; nothing reads it at run time.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class ReadOnlyAttribute : PropertyAttribute
{
}
