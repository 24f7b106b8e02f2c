using UnityEngine;

public class RotationEffect : MonoBehaviour {

    RectTransform node;
    public float speed = 250.0f;
    public Vector3 axis = new Vector3(0.0f, 0.0f, 1.0f);

	// Use this for initialization
	void Awake () {
        node = GetComponent<RectTransform>();
	}
	
	// Update is called once per frame
	void Update () {
        node.Rotate(axis, -Time.deltaTime * speed, Space.Self);
	}
}
