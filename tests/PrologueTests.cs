using System;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class ProbeTests : GameTest
{
    private readonly ITestOutputHelper o;
    public ProbeTests(ITestOutputHelper o) { this.o = o; }

    [Fact]
    public void Probe()
    {
        Assert.True(Scenes.LoadWorld(menu => { menu.InitEndlessMode(); menu.ButtonEndlessNewGame.GetComponent<UnityEngine.UI.Button>().onClick.Invoke(); }));
        for (int i = 0; i < 900; i++)
        {
            Engine.Step();
            foreach (var c in AICarManager.Instance.Cars)
            {
                var cs = c.GetComponent<CarScript>();
                o.WriteLine($"{i} {c.GetInstanceID()} pos={c.transform.position} rot={c.transform.eulerAngles.y:F1} dir={cs.CurrentDirectionVector} node={cs.CurrentNode?.name} speed={cs.FollowSpeed}");
            }
        }
    }
}
