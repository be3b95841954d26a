/*
 * Empty property attribute; it carries no data of its own.
 */
using UnityEngine;

public class SortingLayerAttribute : PropertyAttribute
{
}
