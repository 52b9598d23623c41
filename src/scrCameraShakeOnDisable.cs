using UnityEngine;

public class scrCameraShakeOnDisable : MonoBehaviour
{
	/// <summary>
	/// Shakes the orbit camera whenever this object is disabled or destroyed, if such a camera
	/// exists.
	/// </summary>
	private void OnDisable()
	{
		
		scrOrbitCameraController cam = FindObjectOfType(typeof(scrOrbitCameraController)) as scrOrbitCameraController;
		
		if (cam != null)
			cam.Shake();
	}
}
