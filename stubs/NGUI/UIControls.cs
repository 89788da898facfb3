// Stand-in for NGUI's controls (UIWidgetContainer, UIButtonColor, UIButton, UIToggle, UIProgressBar, UISlider,
// UIPopupList, UIEventListener): they keep their values and fire their EventDelegate lists as NGUI does, with
// UIButton.current, UIToggle.current, UIProgressBar.current and UIPopupList.current set during the callbacks. Clicks
// arrive from UICamera as OnClick messages; an open popup list shows a row per item whose click chooses it.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
}

/// <summary>Tints its target widget by state (normal / disabled).</summary>
public class UIButtonColor : UIWidgetContainer
{
	public GameObject tweenTarget;
	public Color defaultColor = Color.white;
	public Color disabledColor = Color.grey;

	bool mIsEnabled = true;

	public virtual bool isEnabled
	{
		get { return enabled && mIsEnabled; }
		set
		{
			mIsEnabled = value;
			GameObject target = tweenTarget != null ? tweenTarget : gameObject;
			UIWidget widget = target.GetComponent<UIWidget>();
			if (widget != null)
			{
				widget.color = value ? defaultColor : disabledColor;
			}
		}
	}
}

public class UIButton : UIButtonColor
{
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	protected virtual void OnClick()
	{
		if (current == null && isEnabled)
		{
			current = this;
			EventDelegate.Execute(onClick);
			current = null;
		}
	}
}

public class UIToggle : UIWidgetContainer
{
	public static List<UIToggle> list = new List<UIToggle>();
	public static UIToggle current;

	/// <summary>Toggles with the same non-zero group are exclusive.</summary>
	public int group;
	public bool startsActive;
	public bool optionCanBeNone;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool mIsActive;
	bool mSet;

	public bool value
	{
		get { return mIsActive; }
		set { Set(value, true); }
	}

	public void Set(bool state, bool notify = true)
	{
		mSet = true;
		if (mIsActive == state)
		{
			return;
		}
		if (state && group != 0)
		{
			foreach (UIToggle other in list.ToArray())
			{
				if (other != this && other.group == group && other.mIsActive)
				{
					other.SetInternal(false, notify);
				}
			}
		}
		SetInternal(state, notify);
	}

	void SetInternal(bool state, bool notify)
	{
		mIsActive = state;
		if (notify)
		{
			UIToggle previous = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = previous;
		}
	}

	void Awake()
	{
		if (!mSet)
		{
			mIsActive = startsActive;
		}
	}

	void OnEnable()
	{
		list.Add(this);
	}

	void OnDisable()
	{
		list.Remove(this);
	}

	void OnClick()
	{
		if (enabled && (!mIsActive || group == 0 || optionCanBeNone))
		{
			value = !mIsActive;
		}
	}
}

public class UIProgressBar : UIWidgetContainer
{
	public static UIProgressBar current;

	public List<EventDelegate> onChange = new List<EventDelegate>();
	/// <summary>0 for a smooth bar, otherwise the number of steps the value snaps to.</summary>
	public int numberOfSteps;

	[SerializeField] [Range(0f, 1f)] protected float mValue = 1f;

	public float value
	{
		get
		{
			if (numberOfSteps > 1)
			{
				return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
			}
			return mValue;
		}
		set
		{
			float before = this.value;
			mValue = Mathf.Clamp01(value);
			if (before != this.value && current == null)
			{
				current = this;
				EventDelegate.Execute(onChange);
				current = null;
			}
		}
	}
}

public class UISlider : UIProgressBar
{
}

public class UIPopupList : UIWidgetContainer
{
	public static UIPopupList current;

	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public Color textColor = Color.white;

	[SerializeField] string mSelectedItem;

	public string value
	{
		get { return mSelectedItem; }
		set { Set(value, true); }
	}

	public bool isOpen
	{
		get { return mChild != null; }
	}

	GameObject mChild;

	public void AddItem(string text)
	{
		items.Add(text);
	}

	/// <summary>Selects the item; the onChange list fires when the selection changed and 'notify' is set.</summary>
	public void Set(string value, bool notify = true)
	{
		if (mSelectedItem == value)
		{
			return;
		}
		mSelectedItem = value;
		if (notify && current == null)
		{
			current = this;
			EventDelegate.Execute(onChange);
			current = null;
		}
	}

	// A tap opens the list, or closes it when open.
	void OnClick()
	{
		if (isOpen)
		{
			Close();
		}
		else
		{
			Show();
		}
	}

	/// <summary>Opens the list beside the popup: a row per item (a label with a collider the host taps) that chooses it.</summary>
	public void Show()
	{
		mChild = new GameObject("Drop-down List");
		mChild.layer = gameObject.layer;
		mChild.transform.SetParent(transform.parent, false);
		foreach (string item in items)
		{
			GameObject row = new GameObject(item);
			row.layer = gameObject.layer;
			row.transform.SetParent(mChild.transform, false);
			UILabel label = row.AddComponent<UILabel>();
			label.text = item;
			label.color = textColor;
			row.AddComponent<BoxCollider>();
			UIEventListener listener = UIEventListener.Get(row);
			listener.parameter = item;
			listener.onClick = OnItemClick;
		}
	}

	void OnItemClick(GameObject row)
	{
		value = (string)UIEventListener.Get(row).parameter;
		Close();
	}

	public void Close()
	{
		if (mChild != null)
		{
			Destroy(mChild);
			mChild = null;
		}
	}
}

/// <summary>Passes the clicks on its object to its onClick delegate, with a parameter of the caller's.</summary>
public class UIEventListener : MonoBehaviour
{
	public object parameter;
	public UICamera.VoidDelegate onClick;

	public static UIEventListener Get(GameObject go)
	{
		return go.AddMissingComponent<UIEventListener>();
	}

	void OnClick()
	{
		if (onClick != null)
		{
			onClick(gameObject);
		}
	}
}
