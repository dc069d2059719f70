/*
 * Account record with a static slot for the local user. Identity, equality and hashing all rest on
 * UserName, which is also the SQLite primary key.
 */
using Leguar.TotalJSON;
using SQLite4Unity3d;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

public class User
{
    /// <summary>
    /// Shared by all code in the process and holds one user at a time.
    /// </summary>
    public static User localUser;

    [PrimaryKey]
    public string UserName {get;set;}
    public string Password {get;set;}
    public string Name {get;set;}
    public bool AI {get;set;}

    public User(){}

    public User(string userName, string password, string name)
    {
        this.UserName = userName;
        this.Password = password;
        this.Name = name;
    }

    /// <summary>
    /// Compares only UserName, matching GetHashCode, so two records with the same user name but a
    /// different password or display name are equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        return this.UserName == (obj as User).UserName;
    }

    public override int GetHashCode()
    {
        return System.HashCode.Combine(UserName);
    }

    /// <summary>
    /// Two nulls are equal, and a null is never equal to a user.
    /// </summary>
    public static bool operator ==(User left, User right){
        if (ReferenceEquals(left, right))
            return true;
    
        if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            return false;
    
        return left.UserName == right.UserName;
    }
    public static bool operator !=(User left, User right)
    {
        return !(left == right);
    }
}
