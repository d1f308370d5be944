using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;


[Serializable]
public class ContactItemInit : MonoBehaviour
{
    public ContactsHandler scContactsHandler;

    public ContactItemInit()
    {
    }

    public virtual void Start()
    {
        // Needs a GameObject named "EventSystem" holding a ContactsHandler; if none is found, Find
        // returns null and this line throws.
        scContactsHandler = ((ContactsHandler)(GameObject.Find("EventSystem").GetComponent(typeof(ContactsHandler))));
        // Passes the parent object, not this button, so the handler gets the whole contact entry.
        this.gameObject.GetComponent<Button>().onClick.AddListener(() => scContactsHandler.ContactButton(((GameObject)((Component)this.transform.parent).gameObject)));
    }

    public virtual void Update()
    {
    }

    public virtual void Main()
    {
    }
}
