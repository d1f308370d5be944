// Stand-in for the UnityScript runtime libraries (Boo.Lang and UnityScript.Lang): the few types and
// calls the client's scripts make of them.
using System.Collections;
using System.Collections.Generic;

namespace Boo.Lang
{
	public class Hash : Hashtable { }
}

namespace UnityScript.Lang
{
	public class Array
	{
		readonly List<object> items = new List<object>();

		public int length => items.Count;

		public void Add(object value) => items.Add(value);

		public object Shift()
		{
			object first = items[0];
			items.RemoveAt(0);
			return first;
		}
	}
}
