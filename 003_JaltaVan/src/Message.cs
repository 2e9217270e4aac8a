/*
 * The general message popup. DisplaySimpleMessage shows a title, a body and one OK button, and
 * DisplayYesNoMessage shows Yes and No buttons. The button labels default to the localised Okay,
 * Yes and No texts and can be replaced per message. A message asked for while another one is up
 * waits in a queue and is shown when the current one is answered, so every caller's callback
 * runs. Answering hides the popup first and then calls back; the back button answers OK on a
 * simple message and No on a yes/no message.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Message : UISingletonScreen<Message>
{
    [Header("-= Labels =-")]
    [SerializeField] private UILabel m_TitleLabel;
    [SerializeField] private UILabel m_BodyLabel;

    [Header("-= Buttons =-")]
    [SerializeField] private UIButton m_OkButton;
    [SerializeField] private UILabel m_OkLabel;
    [SerializeField] private UIButton m_YesButton;
    [SerializeField] private UILabel m_YesLabel;
    [SerializeField] private UIButton m_NoButton;
    [SerializeField] private UILabel m_NoLabel;

    private class MessageInfo
    {
        public bool yesNo;
        public string title;
        public string body;
        public Action onOk;
        public Action onYes;
        public Action onNo;
        public Action<bool> onAnswered;
        public string okText;
        public string yesText;
        public string noText;
    }

    private readonly List<MessageInfo> m_Queue = new List<MessageInfo>();
    private MessageInfo m_Current;

    protected override string m_ScreenName
    {
        get { return "Message"; }
    }

    public void DisplaySimpleMessage(string lTitle, string lMessage, Action lOkCallback = null, string lOkText = null)
    {
        Display(new MessageInfo
        {
            yesNo = false,
            title = lTitle,
            body = lMessage,
            onOk = lOkCallback,
            okText = lOkText,
        });
    }

    /// <summary>
    /// lAnsweredCallback, when given, runs after the yes or no callback with true for yes.
    /// </summary>
    public void DisplayYesNoMessage(string lTitle, string lMessage, Action lYesCallback, Action lNoCallback, Action<bool> lAnsweredCallback = null)
    {
        Display(new MessageInfo
        {
            yesNo = true,
            title = lTitle,
            body = lMessage,
            onYes = lYesCallback,
            onNo = lNoCallback,
            onAnswered = lAnsweredCallback,
        });
    }

    /// <summary>
    /// Empty or null button texts keep the localised Yes and No.
    /// </summary>
    public void DisplayYesNoMessage(string lTitle, string lMessage, Action lYesCallback, Action lNoCallback, string lYesText, string lNoText = null)
    {
        Display(new MessageInfo
        {
            yesNo = true,
            title = lTitle,
            body = lMessage,
            onYes = lYesCallback,
            onNo = lNoCallback,
            yesText = lYesText,
            noText = lNoText,
        });
    }

    private void Display(MessageInfo lInfo)
    {
        if (m_Current != null)
        {
            m_Queue.Add(lInfo);
            return;
        }

        m_Current = lInfo;
        Setup(lInfo);
        ShowMenu();
    }

    private void Setup(MessageInfo lInfo)
    {
        m_TitleLabel.text = lInfo.title;
        m_BodyLabel.text = lInfo.body;

        m_OkButton.gameObject.SetActive(!lInfo.yesNo);
        m_YesButton.gameObject.SetActive(lInfo.yesNo);
        m_NoButton.gameObject.SetActive(lInfo.yesNo);

        if (lInfo.yesNo)
        {
            SetButton(m_YesButton, m_YesLabel, lInfo.yesText, LocalisationEnum.Yes, OkCallback);
            SetButton(m_NoButton, m_NoLabel, lInfo.noText, LocalisationEnum.No, NoCallback);
        }
        else
        {
            SetButton(m_OkButton, m_OkLabel, lInfo.okText, LocalisationEnum.Okay, OkCallback);
        }
    }

    private void SetButton(UIButton lButton, UILabel lLabel, string lText, LocalisationEnum lDefaultText, EventDelegate.Callback lCallback)
    {
        lButton.onClick = new List<EventDelegate> { new EventDelegate(lCallback) };
        if (lLabel != null)
        {
            lLabel.text = string.IsNullOrEmpty(lText) ? SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(lDefaultText.ToString()) : lText;
        }
    }

    /// <summary>
    /// The OK button of a simple message and the Yes button of a yes/no message.
    /// </summary>
    private void OkCallback()
    {
        Answer(true);
    }

    private void NoCallback()
    {
        Answer(false);
    }

    protected override void BackButton()
    {
        Answer(false);
    }

    public override void HideMenu()
    {
        base.HideMenu();
        // Closed from outside (a cleared screen stack) the message is dropped unanswered; covered
        // by another screen it waits in the stack.
        if (!UIScreen.IsScreenInStack(this))
        {
            m_Current = null;
        }
    }

    private void Answer(bool lYes)
    {
        MessageInfo lInfo = m_Current;
        if (lInfo == null)
        {
            return;
        }

        m_Current = null;
        HideMenu();

        if (!lInfo.yesNo)
        {
            if (lInfo.onOk != null)
            {
                lInfo.onOk();
            }
        }
        else
        {
            Action lCallback = lYes ? lInfo.onYes : lInfo.onNo;
            if (lCallback != null)
            {
                lCallback();
            }
            if (lInfo.onAnswered != null)
            {
                lInfo.onAnswered(lYes);
            }
        }

        // A callback may have asked for a message itself, which is then already showing.
        if (m_Current == null && m_Queue.Count > 0)
        {
            MessageInfo lNext = m_Queue[0];
            m_Queue.RemoveAt(0);
            Display(lNext);
        }
    }
}
