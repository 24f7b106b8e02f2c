/*
 * On awake, adds the marker components No1 to No4 to the children named "No.1" to "No.4" and links
 * each one's Next to the following child, leaving No4's Next unset.
 */
using UnityEngine;

public class LoginPreEffect : MonoBehaviour {

	void Awake () 
    {
        
        var no1 = transform.FindChild("No.1").gameObject.AddComponent<No1>();
        var no2 = transform.FindChild("No.2").gameObject.AddComponent<No2>();
        var no3 = transform.FindChild("No.3").gameObject.AddComponent<No3>();
        var no4 = transform.FindChild("No.4").gameObject.AddComponent<No4>();
        no1.Next = no2.gameObject;
        no2.Next = no3.gameObject;
        no3.Next = no4.gameObject;
	}

    /// <summary>
    /// The four classes are alike; only their type says which step an object is.
    /// </summary>
    public class No1 : MonoBehaviour
    {
        public GameObject Next;
    }

    public class No2 : MonoBehaviour
    {
        public GameObject Next;
    }

    public class No3 : MonoBehaviour
    {
        public GameObject Next;
    }

    public class No4 : MonoBehaviour
    {
        public GameObject Next;
    }
}
