using System;

namespace SonicDash
{
    /// <summary>
    /// Marks a struct whose properties are saved in the player state; PlayerStateDictionary walks
    /// only classes and structs that carry it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Struct)]
    public class PlayerStateStruct : Attribute
    {
    }
}
