/*
 * A property attribute with no data; it only marks a field.
 */
using UnityEngine;

public class LayerAttribute : PropertyAttribute
{
    public LayerAttribute()
    {
    }
}
