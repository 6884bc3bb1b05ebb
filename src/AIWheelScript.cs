/*
 * Classifies a wheel from its object name as front or rear and left or right, and builds a short
 * Name from the enum descriptions.
 */
using Lanmevia;
using System.ComponentModel;
using UnityEngine;

public class AIWheelScript : MonoBehaviour
{
    public WheelTag Direction;
    public WheelTag Position;

    [HideInInspector] public string Name;

    readonly string LeftTag = "_L";
    readonly string FrontTag = "_F_";

    public void GenerateTag()
    {
        // A name such as "Wheel_F_L" yields Front and Left with Name "_F_L". Any name without the
        // tags counts as rear right, giving "_R_R".
        Position = name.Contains(FrontTag) ? WheelTag.Front : WheelTag.Rear;
        Direction = name.Contains(LeftTag) ? WheelTag.Left : WheelTag.Right;
        Name = $"{Position.Description()}{Direction.Description()}";
    }

    public enum WheelTag
    {
        [Description("_F")]
        Front,
        [Description("_R")]
        Rear,
        [Description("_L")]
        Left,
        [Description("_R")]
        Right
    }
}
