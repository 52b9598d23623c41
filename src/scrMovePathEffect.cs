using UnityEngine;

public class scrMovePathEffect : MonoBehaviour {
	protected Vector3   pos;
	protected Vector3 	lastPos;
	
	/// <summary>
	/// Only the start position is captured; Update does nothing.
	/// </summary>
	public LineRenderer line;
	
	private void OnEnable () {
		pos 							= transform.position;
	}
	
	// Update is called once per frame
	void Update () {
	}
}
