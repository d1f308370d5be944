/*
 * Drives the login and registration screen of a chat client and keeps a signed-in session alive
 * against a PHP backend. Start and LoginButton feed SubmitCredentials, and RegisterButton leads to
 * RegisterCredentials. Both coroutines post to the server, show a loading overlay while they wait,
 * and on success call LoggedIn. LoggedIn saves the credentials to PlayerPrefs, switches to the
 * contacts canvas and starts Heartbeat. LoginPhase is shared state: 0 shows the plain login form
 * and 1 shows the registration form. Update reads LoginPhase every frame to show field errors and
 * to enable the register button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
 
[Serializable]
public class LogInHandler : MonoBehaviour
{
	/// <summary>
	/// Base address of the server. Script names such as "login.php" are appended to it directly, so
	/// it must end with its own path separator.
	/// </summary>
	public string sURL;
	public GameObject oCanvas;
	public GameObject oName;
	public string sName;
	public string sPassword;
	public string sAge;
	public GameObject oPassword;
	public GameObject oConfirm;
	public GameObject oGender;
	public GameObject oAge;
	public GameObject oMale;
	public GameObject oFemale;
	public GameObject oButtonGroup;
	public GameObject oButtonLogin;
	public GameObject oButtonRegister;
	public GameObject oButtonCancel;
	public GameObject oCredentialsWindow;
	public GameObject oCredentialsArea;
	public GameObject oCredentialsScrollbar;
	public int iDPI;
	public float fInches;
	public float iPixels;
	/// <summary>
	/// 0 means the login form is shown and 1 means the registration form is shown. Only
	/// RegisterButton and CancelButton change it.
	/// </summary>
	public int LoginPhase = 0;

	public Image iCredentialsWindow;
	public Image iCredentialsArea;
	public Image iCredentialsScrollbar;
	public Image iCredentialsScrollHandle;
	
	/// <summary>
	/// Sent unescaped in the register query. It changes only through ToggleGender or from a login
	/// response.
	/// </summary>
	public string sGender = "Male";
	public bool bLoggedIn = false;
	public GameObject oLoginCanvas;
	public GameObject oContactsCanvas;
	public GameObject oMessengerCanvas;
	public GameObject oOverlayCanvas;
	public GameObject oLoadingPanel;
	public Text scLoadingText;
	public Text scLoadingSubtext;
	public GameObject oIndicator;
	
	public ContactsHandler scContactsHandler;
	public MessageHandler scMessageHandler;
	public EventSystem scEventSystem;

	/// <summary>
	/// Restores the saved name into the input field. It logs in again automatically only when
	/// LoggedIn() previously stored the flag as 1 and a name was saved.
	/// </summary>
	public virtual void Start()
	{
		sName = PlayerPrefs.GetString("sName", String.Empty);
		sPassword = PlayerPrefs.GetString("sPassword", String.Empty);
		oName.GetComponent<InputField>().text = sName;
		if(PlayerPrefs.GetInt("LoggedIn", 0) == 1 && sName != String.Empty)
			StartCoroutine(SubmitCredentials(sName, sPassword));
	}
	
	/// <summary>
	/// Both fields must be non-empty before a request is made. Otherwise the press is ignored
	/// silently.
	/// </summary>
	public virtual void LoginButton()
	{
		sName = oName.GetComponent<InputField>().text;
		sPassword = oPassword.GetComponent<InputField>().text;
		if(oName.GetComponent<InputField>().text != String.Empty && oPassword.GetComponent<InputField>().text != String.Empty)
			StartCoroutine(SubmitCredentials(sName, sPassword));
	}
	
	/// <summary>
	/// The name parameter hides the field of the same name. Assigning sName inside this method
	/// changes only the parameter, and LoggedIn saves the field value set before the call.
	/// </summary>
	public virtual IEnumerator SubmitCredentials(string sName, string sPassword)
	{
		oOverlayCanvas.active = true;
		oLoadingPanel.active = true;
		scLoadingText.text = "Logging In";
		oIndicator.active = true;
		scLoadingSubtext.text = "Hang in there!";

		WWWForm form = new WWWForm();
		form.AddField("password", sPassword);
		// The name goes in the escaped query string. The password goes in the POST body through
		// the form.
		string sLoginURL = sURL + "login.php?name=" + WWW.EscapeURL(sName);
		WWW www = new WWW (sLoginURL, form);
		yield return www;
		
		// On a network error the overlay is simply closed, with no message.
		if (www.error != null) { oIndicator.active = false; oLoadingPanel.active = false; oOverlayCanvas.active = false; yield break; }
		
		// The literal "false" means the login was rejected. Any other body is read as
		// comma-terminated fields, in order: name, age, gender, gender preference, min age, max
		// age, searching flag.
		if(www.text != "false")
		{
			int i = 0;
			int j = 0;
			while(www.text.Substring(j, 1) != ",")
				j++;
			
			sName = www.text.Substring(i, j - 1);
			i += j + 1;
			j = 0;
			// Each scan starts at i and counts j up to the next comma. For "abc,25,...", i becomes
			// 4 after the first field, the comma is found at j=2, sAge = "25", and i moves to 7.
			while(www.text.Substring(i + j, 1) != ",")
				j++;
			
			sAge = www.text.Substring(i, j);
			i += j + 1;
			j = 0;
			while(www.text.Substring(i + j, 1) != ",")
				j++;
			
			sGender = www.text.Substring(i, j);
			i += j + 1;
			j = 0;
			while(www.text.Substring(i + j, 1) != ",")
				j++;
			
			scContactsHandler.sGenderPreference = www.text.Substring(i, j);
			i += j + 1;
			j = 0;
			while(www.text.Substring(i + j, 1) != ",")
				j++;
			
			scContactsHandler.sMinAge = www.text.Substring(i, j);
			i += j + 1;
			j = 0;
			while(www.text.Substring(i + j, 1) != ",")
				j++;
			
			scContactsHandler.sMaxAge = www.text.Substring(i, j);
			i += j + 1;
			j = 0;
			while(www.text.Substring(i + j, 1) != ",")
				j++;
			
			scContactsHandler.sSearching = www.text.Substring(i, j);
			// The overlay is hidden before LoggedIn, so the contacts canvas is visible straight
			// away.
			oIndicator.active = false;
			oLoadingPanel.active = false;
			oOverlayCanvas.active = false;
			LoggedIn();
		}
		else
		{
			oIndicator.active = false;
			scLoadingText.text = "Log In Failed";
			scLoadingSubtext.text = "Incorrect username and/or password";
			// Only the password is cleared, so the name stays for the next try.
			oPassword.GetComponent<InputField>().text = String.Empty;
			// The failure message stays on screen for 3 seconds before the overlay closes.
			yield return new WaitForSeconds(3);
			oLoadingPanel.active = false;
			oOverlayCanvas.active = false;
		}
	}
	
	/// <summary>
	/// The first press (phase 0) only reveals the age, gender and confirm fields. It also disables
	/// the button until Update finds the form valid. A press in phase 1 submits.
	/// </summary>
	public virtual void RegisterButton()
	{
		if(LoginPhase == 0)
		{
			LoginPhase = 1;
			oButtonRegister.GetComponent<Button>().interactable = false;
			// Lifts the button group to y=78 in world space to make room for the extra fields.
			// CancelButton puts it back at 0.
			oButtonGroup.transform.position = new Vector3(oButtonGroup.transform.position.x, 78, oButtonGroup.transform.position.z);
			oButtonLogin.active = false;
			oButtonCancel.active = true;
			oAge.active = true;
			oGender.active = true;
			oConfirm.active = true;
		}
		else if(LoginPhase == 1)
		{
			// This repeats the emptiness and match checks. The length and minimum-age limits are
			// enforced only through the button's interactable state in Update.
			if(oName.GetComponent<InputField>().text != String.Empty && oPassword.GetComponent<InputField>().text != String.Empty && oConfirm.GetComponent<InputField>().text == oPassword.GetComponent<InputField>().text && oAge.GetComponent<InputField>().text != String.Empty)
			{
				StartCoroutine(RegisterCredentials());
			}
		}
	}
	
	public virtual void CancelButton()
	{
		if(LoginPhase == 1)
		{
			LoginPhase = 0;
			oButtonGroup.transform.position = new Vector3(oButtonGroup.transform.position.x, 0, oButtonGroup.transform.position.z);
			oButtonLogin.active = true;
			oButtonCancel.active = false;
			oAge.active = false;
			oGender.active = false;
			oConfirm.active = false;
		}
	}
	
	public virtual void ToggleGender(string sInput)
	{
		sGender = sInput;
	}

	/// <summary>
	/// First checks whether the name is free, then registers. Each request ends the coroutine early
	/// on a network error.
	/// </summary>
	public virtual IEnumerator RegisterCredentials()
	{
		oOverlayCanvas.active = true;
		oLoadingPanel.active = true;
		scLoadingText.text = "Checking Availability";
		oIndicator.active = true;
		scLoadingSubtext.text = "Sorting through names";
		
		sName = oName.GetComponent<InputField>().text;
		sPassword = oPassword.GetComponent<InputField>().text;
		sAge = oAge.GetComponent<InputField>().text;
		
		string sRegisterURL = sURL + "checkname.php?name=" + WWW.EscapeURL(sName);
		WWW www = new WWW (sRegisterURL);
		yield return www;
		if (www.error != null) { oIndicator.active = false; oLoadingPanel.active = false; oOverlayCanvas.active = false; yield break; }
		
		// checkname.php answering "false" means no account has that name yet. Any other answer is
		// treated as the name being taken.
		if(www.text == "false")
		{
			scLoadingText.text = "Registering Account";
			oIndicator.active = true;
			scLoadingSubtext.text = "Welcome to Idle Chat";
			
			WWWForm form = new WWWForm();
			form.AddField("password", sPassword);
			sRegisterURL = sURL + "register.php?name=" + WWW.EscapeURL(sName) + "&age=" + sAge + "&gender=" + sGender;
			www = new WWW (sRegisterURL, form);
			yield return www;
			if (www.error != null) { oIndicator.active = false; oLoadingPanel.active = false; oOverlayCanvas.active = false; yield break; }
			
			// Only the exact body "true" counts as success.
			if(www.text == "true")
			{
				LoggedIn();
			}
			else
			{
				oIndicator.active = false;
				scLoadingText.text = "Registration Failed";
				scLoadingSubtext.text = "Please try again.";
				yield return new WaitForSeconds(3);
				oLoadingPanel.active = false;
				oOverlayCanvas.active = false;
			}
		}
		else
		{
			oIndicator.active = false;
			scLoadingText.text = "Account Name Taken";
			scLoadingSubtext.text = "Please choose another name.";
			yield return new WaitForSeconds(3);
			oLoadingPanel.active = false;
			oOverlayCanvas.active = false;
			// Name and both password fields are cleared so the user starts over. Age and gender
			// are kept.
			oName.GetComponent<InputField>().text = String.Empty;
			oPassword.GetComponent<InputField>().text = String.Empty;
			oConfirm.GetComponent<InputField>().text = String.Empty;
		}
	}

	/// <summary>
	/// Persists the name, password and logged-in flag so that Start can sign in again on the next
	/// launch.
	/// </summary>
	public virtual void LoggedIn()
	{
		bLoggedIn = true;
		PlayerPrefs.SetInt("LoggedIn", 1);
		PlayerPrefs.SetString("sName", sName);
		PlayerPrefs.SetString("sPassword", sPassword);
		PlayerPrefs.Save();
		oLoginCanvas.active = false;
		oContactsCanvas.active = true;
		StartCoroutine(scContactsHandler.Init());
		StartCoroutine(Heartbeat());
	}
	
	/// <summary>
	/// The URL is built once, so the name and push key in use at login are the ones sent for the
	/// whole session.
	/// </summary>
	public virtual IEnumerator Heartbeat()
	{
		string sHeartbeatURL = sURL + "heartbeat.php?name=" + WWW.EscapeURL(sName) + "&pushkey=" + scMessageHandler.sPushkey;
		while(true)
		{
			WWW www = new WWW(sHeartbeatURL);
			// The heartbeat response is awaited but never read. The yield only orders it before
			// the contacts refresh.
			yield return www;
			yield return StartCoroutine(scContactsHandler.GetContacts());
			yield return new WaitForSeconds(10);
			// The flag is checked only after the 10-second wait, so clearing bLoggedIn stops the
			// loop at most one cycle later.
			if(!bLoggedIn)
			{
				break;
			}
		}
	}
	
	public virtual void Update()
	{
		// The back key closes the messenger view when it is open. From the contacts or login
		// screen it quits the app.
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			if(oMessengerCanvas.active == true)
			{
				scMessageHandler.BackButton();
			}
			else if(oContactsCanvas.active == true)
			{
				Application.Quit();
			}
			else if(oLoginCanvas.active == true)
			{
				Application.Quit();
			}
		}
		
		GameObject oSelected = scEventSystem.currentSelectedGameObject;
		
		// Errors show only in phase 1, for a non-empty field that does not have focus, so nothing
		// is flagged while the user types. For example, "abc" shows the error once focus leaves
		// the field.
		if(oName.GetComponent<InputField>().text.Length < 4 && oName.GetComponent<InputField>().text.Length > 0 && oSelected != oName && LoginPhase == 1)
		{
			oName.transform.FindChild("ErrorText").GetComponent<Text>().text = "Min 4 characters";
		}
		else
		{
			oName.transform.FindChild("ErrorText").GetComponent<Text>().text = String.Empty;
		}
		
		if(oPassword.GetComponent<InputField>().text.Length < 6 && oPassword.GetComponent<InputField>().text.Length > 0 && oSelected != oPassword && LoginPhase == 1)
		{
			oPassword.transform.FindChild("ErrorText").GetComponent<Text>().text = "Min 6 characters";
		}
		else
		{
			oPassword.transform.FindChild("ErrorText").GetComponent<Text>().text = String.Empty;
		}
		
		if(oAge.GetComponent<InputField>().text.Length > 0 && oSelected != oAge && LoginPhase == 1)
		{
			// A non-numeric age shows no message here, but Update still keeps the register button
			// disabled for it. For example, "12" shows "Min age 13".
			if(int.TryParse(oAge.GetComponent<InputField>().text, out int iAge) && iAge < 13)
			{
				oAge.transform.FindChild("ErrorText").GetComponent<Text>().text = "Min age 13";
			}
		}
		else
		{
			oAge.transform.FindChild("ErrorText").GetComponent<Text>().text = String.Empty;
		}
		
		if(oConfirm.GetComponent<InputField>().text != oPassword.GetComponent<InputField>().text && LoginPhase == 1 && oSelected != oConfirm && oConfirm.GetComponent<InputField>().text.Length > 0)
		{
			oConfirm.transform.FindChild("ErrorText").GetComponent<Text>().text = "Does not match password";
		}
		else
		{
			oConfirm.transform.FindChild("ErrorText").GetComponent<Text>().text = String.Empty;
		}
		
		if(LoginPhase == 1)
		{
			// The register button is enabled only when the name has at least 4 characters, the
			// password at least 6, the confirmation matches, and the age parses to 13 or more.
			// Outside phase 1 the button is always enabled.
			if(oName.GetComponent<InputField>().text.Length < 4 || oPassword.GetComponent<InputField>().text.Length < 6 || oAge.GetComponent<InputField>().text.Length < 1 || oConfirm.GetComponent<InputField>().text != oPassword.GetComponent<InputField>().text)
			{
				oButtonRegister.GetComponent<Button>().interactable = false;
			}
			else
			{
				if(!int.TryParse(oAge.GetComponent<InputField>().text, out int iAge) || iAge < 13)
				{
					oButtonRegister.GetComponent<Button>().interactable = false;
				}
				else
				{
					oButtonRegister.GetComponent<Button>().interactable = true;
				}
			}
		}
		else
		{
			oButtonRegister.GetComponent<Button>().interactable = true;
		}
		
		// The scrollbar and its handle fade to alpha 0.5 only when the content area is taller than
		// the window. Otherwise they go to 0. The alpha checks stop the colors from being
		// reassigned every frame.
		if(iCredentialsWindow.rectTransform.rect.height < iCredentialsArea.rectTransform.rect.height)
		{
			if(iCredentialsScrollbar.color.a == 0)
			{
				Color newColor;
				newColor = iCredentialsScrollbar.color; newColor.a = 0.5f; iCredentialsScrollbar.color = newColor;
				newColor = iCredentialsScrollHandle.color; newColor.a = 0.5f; iCredentialsScrollHandle.color = newColor;
			}
		}
		
		if(iCredentialsWindow.rectTransform.rect.height >= iCredentialsArea.rectTransform.rect.height)
		{
			if(iCredentialsScrollbar.color.a > 0)
			{
				Color newColor;
				newColor = iCredentialsScrollbar.color; newColor.a = 0; iCredentialsScrollbar.color = newColor;
				newColor = iCredentialsScrollHandle.color; newColor.a = 0; iCredentialsScrollHandle.color = newColor;
			}
		}
	}
}
