/*
 * Plain data record holding a sequence number, a name and a file string.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using static Unity.Collections.AllocatorManager;

public class DatabaseInfo
{
    public int seq { get; set; }
    public string name { get; set; }
    public string file { get; set; }
}
