/*
 * After waiting one frame, copies HostText's text into ThisText once; later changes to HostText
 * are not mirrored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
[Serializable]
public class CopyText : MonoBehaviour
{
    public Text HostText;
    public Text ThisText;
    public virtual IEnumerator Start()
    {
        yield return null;
        this.ThisText.text = this.HostText.text;
    }
    public virtual void Update()
    {
    }
    public virtual void Main()
    {
    }
}
