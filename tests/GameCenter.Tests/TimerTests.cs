using System.Collections.Generic;
using common;
using UnityEngine;
using Xunit;

public class TimerTests
{
    [Fact]
    public void CountdownAndDelayCallRunOnTheStartsFixedSteps()
    {
        using var kiosk = new Kiosk();
        var updates = new List<float>();
        int overs = 0, delayed = 0, chained = 0;
        TimerUtils.getInstance().setCountdown(1f, () => overs++, remains => updates.Add(remains), 0.2f);
        TimerUtils.getInstance().setDelayCall(() => delayed++);
        // 延迟调用里再设的延迟调用在下一步执行
        TimerUtils.getInstance().setDelayCall(() => TimerUtils.getInstance().setDelayCall(() => chained++));

        StandInHost.RunSeconds(0.55f, 0.05f);
        Assert.Equal(1, delayed);
        Assert.Equal(1, chained);
        Assert.Equal(2, updates.Count);
        Assert.Equal(0.8f, updates[0], 3);
        Assert.Equal(0, overs);

        StandInHost.RunSeconds(0.6f, 0.05f);
        Assert.Equal(1, overs);
        Assert.Equal(5, updates.Count);
        Assert.Equal(1, delayed);
    }

    [Fact]
    public void TimerRemovedFromItsOwnUpdateStopsAndRepeatsCatchUp()
    {
        using var kiosk = new Kiosk();
        int calls = 0, id = 0, caught = 0, repeatedCalls = 0, repeatedId = 0;
        id = TimerUtils.getInstance().setCountdown(10f, null, remains =>
        {
            calls++;
            TimerUtils.getInstance().removeTimer(id);
        }, 0.1f);
        // 补调中移除自己:不再补调
        repeatedId = TimerUtils.getInstance().setCountdown(10f, null, remains =>
        {
            repeatedCalls++;
            TimerUtils.getInstance().removeTimer(repeatedId);
        }, 0.01f, 2);
        // 间隔小于一个固定步长时,按重复次数补调
        TimerUtils.getInstance().setCountdown(10f, null, remains => caught++, 0.01f, 2);

        StandInHost.RunSeconds(0.5f, 0.05f);
        Assert.Equal(1, calls);
        Assert.Equal(1, repeatedCalls);
        Assert.Equal(2 * 25, caught);
        Assert.Empty(StandInHost.Exceptions);
    }
}
