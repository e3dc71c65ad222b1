/*
 * Chat window toggled by Enter. Opening it shows every window in WindowsToShow, clears and focuses
 * the input and resets the history cursor. Closing it with Enter hides the windows, then sends the
 * input text and records it in the local history. Incoming messages from ChatManager are appended
 * to the log, and the log's container is shown for a limited time while the window is closed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class WindowChat : MonoBehaviour {

	public static WindowChat Instance;

	/// <summary>
	/// Only the first window decides whether the chat counts as open.
	/// </summary>
	public bool IsShowing {
		get { return WindowsToShow[0].IsOpen; }
	}

	public UIWindow[] WindowsToShow;

	public TMP_InputField InputMessage;
	public TextMeshProUGUI TextMessages;
	public GameObject MessageContainer;
	public ScrollRect ScrollView;

	public float ShowDuration = 10;

	private float m_timeToShowMessageContainer;
	private List<string> m_lastMessages;
	private int m_lastMsgId;

	private void Awake() {
		Instance = this;
		m_lastMessages = new List<string>();

		TextMessages.text = string.Empty;
		// The handler is attached only if ChatManager exists when Awake runs.
		if( ChatManager.Instance!=null ) {
			ChatManager.Instance.OnReceivedMessage += OnReceivedMessage;	
		}
	}

	private void Update() {

		bool shouldSend = Input.GetKeyDown( KeyCode.Return );
		bool shouldSend2 = Input.GetKeyDown( KeyCode.KeypadEnter );

		if( shouldSend || shouldSend2 ) {
			if( IsShowing ) {
				Hide();
				// Hide leaves the input text in place, so it can still be sent after the windows
				// close.
				SendTextboxMessage();
			}
			else {
				Show();
			}
		}

		if( IsShowing ) {
			if( Input.GetKeyDown( KeyCode.UpArrow ) ) {
				gotoPreviousLine();
			}
			else if( Input.GetKeyDown( KeyCode.DownArrow ) ) {
				gotoNextLine();
			}
		}

		// A zero timer means no timeout, so the container stays visible until Hide.
		if( m_timeToShowMessageContainer>0f ) {
			m_timeToShowMessageContainer -= SGTimeManager.Instance.DeltaTime;

			if( m_timeToShowMessageContainer<=0f ) {
				m_timeToShowMessageContainer = 0f;

				MessageContainer.SetActive( false );
			}
		}
	}

	private void LateUpdate() {
		if( IsShowing ) {
			if( Input.GetKeyDown( KeyCode.Home ) ) {
				bool shift = Input.GetKey( KeyCode.LeftShift ) || Input.GetKey( KeyCode.RightShift );
				InputMessage.MoveToStartOfLine( shift, false );
				if( !shift ) {
					// Without shift, the caret is also placed explicitly at the line start.
					InputMessage.caretPosition = 0;
				}
			}

			if( Input.GetKeyDown( KeyCode.End ) ) {
				bool shift = Input.GetKey( KeyCode.LeftShift ) || Input.GetKey( KeyCode.RightShift );
				InputMessage.MoveToEndOfLine( shift, false );
				if( !shift ) {
					InputMessage.caretPosition = InputMessage.text.Length;
				}
			}
		}
	}

	private void gotoPreviousLine() {
		if( m_lastMsgId<=0 ) { return; } // nothing to do

		// m_lastMsgId starts at the history count, so the first Up shows the newest entry.
		InputMessage.text = m_lastMessages[--m_lastMsgId];
		InputMessage.MoveToEndOfLine( false, false );
		InputMessage.caretPosition = InputMessage.text.Length;
	}

	private void gotoNextLine() {
		if( m_lastMsgId>=m_lastMessages.Count ) { return; } // nothing to do

		// Stepping past the newest entry clears the input, giving back an empty line.
		if( ++m_lastMsgId>=m_lastMessages.Count ) {
			InputMessage.text = string.Empty;
		}
		else {
			InputMessage.text = m_lastMessages[m_lastMsgId];
		}

		InputMessage.MoveToEndOfLine( false, false );
	}

	public void Hide() {
		foreach( UIWindow widow in WindowsToShow ) {
			widow.Hide();
		}
		MessageContainer.SetActive( false );
	}

	public void Show() {
		InputMessage.text = string.Empty;

		foreach( UIWindow window in WindowsToShow ) {
			window.Show();
		}

		// Zero keeps the message log visible for as long as the window is open.
		ShowMessageContainerFor( 0f );

		InputMessage.Select();
		InputMessage.ActivateInputField();

		m_lastMsgId = m_lastMessages.Count;
	}

	private void ShowMessageContainerFor( float seconds ) {
		m_timeToShowMessageContainer = seconds;
		MessageContainer.SetActive( true );
	}

	public void SendTextboxMessage() {
		if( string.IsNullOrEmpty(InputMessage.text) ) {
			return;
		}

		// Adds to the local history before sending; empty input is neither recorded nor sent.
		m_lastMessages.Add( InputMessage.text );

		ChatManager.Instance.SendChatMessage( InputMessage.text );
	}

	private void OnReceivedMessage( object sender, ChatMessageEventArgs e ) {
		TextMessages.text += e.Message + "\r\n";
		// While closed, a new message shows the log for ShowDuration seconds.
		ShowMessageContainerFor( IsShowing ? 0f : ShowDuration );
	}
}
