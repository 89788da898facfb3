/*
 * Checks that UIStateController applies, when switched by name, the label text and colour that
 * each UIStateElement recorded for a state index. State 0 is recorded from the prefab label as it
 * stands, and state 1 after the text and colour are changed. A copy is then switched between the
 * two states and to an unknown name.
 */
using Talrora.UI.State;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.UI
{
	public class UIStateControllerTests : EngineTest
	{
		[Fact]
		public void ChangingStateAppliesTheLabelValuesRecordedForThatState()
		{
			// record the two states on the prefab, as the editor does, then use a copy of it
			var prefab = Resources.Load<GameObject>("Tests/StateLabel");
			var element = prefab.transform.Find("Label").GetComponent<UIStateElement>();
			var prefabLabel = prefab.GetComponentInChildren<UILabel>();
			element.StateAdded(0);
			prefabLabel.text = "Open!";
			prefabLabel.color = Color.green;
			element.StateAdded(1);

			var badge = Object.Instantiate(prefab).GetComponent<UIStateController>();
			var label = badge.GetComponentInChildren<UILabel>();

			badge.ChangeState("locked");
			Assert.Equal("Locked", label.text);
			// "locked" gives the prefab's own values, which were recorded as state 0.
			Assert.Equal(new Color(128 / 255f, 128 / 255f, 128 / 255f, 1f), label.color);

			badge.ChangeState("unlocked");
			Assert.Equal("Open!", label.text);
			Assert.Equal(Color.green, label.color);
			Assert.Equal("unlocked", badge.CurrentStateName);

			// An unknown name keeps the current state.
			badge.ChangeState("missing");
			Assert.Equal("unlocked", badge.CurrentStateName);
		}
	}
}
