/*
 * Makes a contact item's button, when clicked, pass the item's parent object to the
 * ContactsHandler on the scene's EventSystem object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


[Serializable]
public class ContactItemInit : MonoBehaviour
{
    public ContactsHandler scContactsHandler;

    public virtual void Start()
    {
        scContactsHandler = GameObject.Find("EventSystem").GetComponent<ContactsHandler>();
        // The handler receives the button's parent object, not the button itself.
        this.gameObject.GetComponent<Button>().onClick.AddListener(() => scContactsHandler.ContactButton(this.transform.parent.gameObject));
    }

    public virtual void Update()
    {
    }

    public virtual void Main()
    {
    }
}
