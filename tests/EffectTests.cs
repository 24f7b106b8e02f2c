/*
 * Checks that a RotationEffect added to a node of a fresh scene has turned it to a z angle of 110
 * degrees after one second.
 */
using UnityEngine;
using Xunit;

public class EffectTests
{
    [Fact]
    public void RotationEffectTurnsItsNodeBySpeedDegreesASecond()
    {
        using (var scene = new Scene())
        {
            var node = scene.Canvas.transform.FindChild("Loading").gameObject;
            node.AddComponent<RotationEffect>();
            Engine.Run(1f);
            // -250 degrees a second around z: after one second at 360 - 250.
            Assert.Equal(110f, node.transform.localEulerAngles.z, 1);
        }
    }
}
