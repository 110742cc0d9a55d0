using UnityEngine;
using UnityEngine.Events;

public class PermissionPanel : MonoBehaviour
{
    public static UnityAction permissionDone;

    /// <summary>
    /// Called when the user gives permission.
    /// </summary>
    public void GivePermission()
    {
        permissionDone?.Invoke();
    }
}
