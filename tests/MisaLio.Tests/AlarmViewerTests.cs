using System;
using MisaLio.Client.Alarm;
using MisaLio.Common.Dto.Alarm;
using Xunit;
using State = MisaLio.Client.Alarm.AlarmStateHolder.AlarmState;

namespace MisaLio.Tests
{
    public class AlarmViewerTests
    {
        [Fact]
        public void StateMachineAdvancesOnlyFromTheWaitingStateAndRetreatsOnlyToIt()
        {
            var holder = new AlarmStateHolder { CurrentState = State.WaitingForPriorityLevels };
            holder.AdvanceState(State.DefinitionsReceived);
            Assert.Equal(State.WaitingForPriorityLevels, holder.CurrentState);
            holder.AdvanceState(State.ApplyPriorityLevels);
            Assert.Equal(State.ApplyPriorityLevels, holder.CurrentState);

            holder.CurrentState = State.WaitingForUpdates;
            holder.RetreatState(State.RequestDefinitions);
            Assert.Equal(State.WaitingForUpdates, holder.CurrentState);
            holder.RetreatState(State.RequestUpdates);
            Assert.Equal(State.RequestUpdates, holder.CurrentState);
            holder.AdvanceState(State.RequestPriorityLevels);
            Assert.Equal(State.RequestPriorityLevels, holder.CurrentState);
        }

        [Fact]
        public void SavedFiltersComeBackWithTheirPriorities()
        {
            var levels = new PriorityLevelItemList { new PriorityLevelItem("low", 10, 0, 0), new PriorityLevelItem("high", 20, 0, 0) };
            var filter = new AlarmFilter("mine", levels) { IsAcked = false, IsPriority1 = false };
            var copy = new AlarmFilterList();
            copy.Deserialize(new AlarmFilterList { filter }.Serialize());

            Assert.Equal("mine", copy[0].Title);
            Assert.False(copy[0].IsAcked);
            Assert.True(copy[0].IsUnacked);
            Assert.True(copy[0].IsPriority(10));
            Assert.False(copy[0].IsPriority(20));
            Assert.True(copy[0].IsPriority(30));
            Assert.NotNull(MisaLio.Client.Alarm.Strings.strEnterFilterName);
            Assert.NotNull(MisaLio.Client.FileIO.Strings.strOpenFile);
        }

        [Fact]
        public void TopologySharesAGroupThatTwoAreasHold()
        {
            var group = new GroupDefinitionItem { GroupId = Guid.NewGuid(), Description = "Boiler" };
            var site = new AreaDefinitionItem { Id = Guid.NewGuid(), Name = "Site" };
            var hall = new AreaDefinitionItem { Id = Guid.NewGuid(), Name = "Hall" };
            site.AlarmGroups.Add(group);
            hall.AlarmGroups.Add(group);
            site.Areas.Add(hall);

            var item = new AlarmHierarchyItem(site, new System.Collections.Generic.Dictionary<Guid, AlarmHierarchyItem>());

            Assert.False(item.IsAlarmGroup);
            Assert.True(item.Items[0].IsAlarmGroup);
            Assert.Equal("Boiler", item.Items[0].Title);
            Assert.Same(item.Items[0], item.Items[1].Items[0]);
        }
    }
}
