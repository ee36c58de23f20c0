/*
 * Empty Unity PropertyAttribute subclass with no members, applied to fields as a marker.
 */
using UnityEngine;

namespace Reptile
{
    public class CharacterNamePickerAttribute : PropertyAttribute
    {
    } 
}
