/*
 * Scene singleton whose public fields hold the user's school, grade, licence and type.
 */
using UnityEngine;

public class ApplicationManager : Singleton<ApplicationManager>
{
    public int schoolID;
    public int gradeLevel;
    public string licencekey;
    public CaltarelConstants.UserType userType;
    public GameObject loadingPanel;
}
