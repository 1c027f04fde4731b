/*
 * Holds is_mente, is_update and new_version as public strings on a MonoBehaviour.
 */
using UnityEngine;

public class TMaintenance : MonoBehaviour
{
    public string maintenance_id;
    public string is_mente;
    public string is_update;
    public string new_version;
}
