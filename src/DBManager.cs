/*
 * Runs the server side of a networked chess game's account store on SQLite. It handles login,
 * registration, deletion, AI accounts, per-game scores and top-100 rankings. Clients call the
 * server RPCs, which check that the sender is who it claims to be, then read or write through
 * _connection and answer with a client RPC aimed at one client. That client RPC then fires one of
 * the public callback Actions. The connection is opened only in OnNetworkSpawn on the server, so
 * every database method depends on that having run. Score tables are found by reflection as
 * subclasses of UserGameScore, each holding one row per account keyed by UserName. Logged-in state
 * lives in ChessRoomManager.Instance.userIdToUserName, which maps client IDs to user names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Unity.Netcode;
using SQLite4Unity3d;
using Leguar.TotalJSON;


public class DBManager : NetworkBehaviour
{
    /// <summary>
    /// File name of the database, joined with Application.dataPath when the connection is opened.
    /// </summary>
    private string DatabaseName = "UserDB";

    /// <summary>
    /// Set in Awake, so the most recently awakened instance is the one other code reaches.
    /// </summary>
    public static DBManager Instance;

    /// <summary>
    /// Invoked on the receiving client by LoginResultClientRpc; on success the User carries the
    /// password exactly as the client typed it, not the stored hash.
    /// </summary>
    public Action<bool, string, User> LoginCallback;

    public Action<bool, string> RegisterCallback;

    public Action< bool, string> DeleteCallback;

    public Action<bool, string, string> AutoRegisterCallback;


    /// <summary>
    /// Receives the top-100 rows of one game type plus the requesting user's own row.
    /// </summary>
    public Action<List<UserGameScore>, UserGameScore> Rank100Callback;

    /// <summary>
    /// Read from ChessNetworkManager in Awake; only when true does OnNetworkSpawn open the
    /// database.
    /// </summary>
    private bool isServer;

    /// <summary>
    /// Stays null on clients and until OnNetworkSpawn runs on the server.
    /// </summary>
    private SQLiteConnection _connection;

    /// <summary>
    /// Passing this value as the password to DeleteUser skips the password check and also allows
    /// lookup by display name.
    /// </summary>
    private const string adminCode = "ADMIN_CODE_PLACEHOLDER";
    /// <summary>
    /// Lazy cache filled by AllAI on first access and not refreshed afterwards.
    /// </summary>
    private List<string> allAI;
    /// <summary>
    /// AI names handed out by GetRandomAI and not yet released through ReturnAI.
    /// </summary>
    private List<string> aiInGame = new List<string>();

    private void Awake()
    {
        // A ChessNetworkManager must already exist in the scene, because its server flag is read
        // directly.
        isServer = FindAnyObjectByType<ChessNetworkManager>().server;
        Instance = this;
    }

    public override void OnNetworkSpawn()
    {
        // Keeps this object, and with it the open connection, alive across scene loads.
        DontDestroyOnLoad(this.gameObject);
        if (isServer)
        {
            MakeSureServerUserTableExist();
        }
    }
    /// <summary>
    /// Removes every account whose UserName or Name is longer than 12 by Utility.Text_Length. Names
    /// are gathered first and deleted in a second loop, so rows are not removed while the table
    /// query is still being enumerated.
    /// </summary>
    private void ClearLongNameUsers()
    {
        var query = _connection.Table<User>();
        List<string> removeUsers = new List<string>();
        foreach (var item in query)
        {
            if (Utility.Text_Length(item.UserName) > 12 || Utility.Text_Length(item.Name) > 12)
            {
                removeUsers.Add(item.UserName);
            }
        }
        foreach (var uName in removeUsers)
        {
            // The admin code lets DeleteUser remove the account without knowing its password.
            DeleteUser(uName, adminCode, out string res);
        }
    }
    /* ---------------- 增加测试用户 ---------------- */
    [Rpc(SendTo.Server)]
    public void AddTestUserServerRpc(string userName, int score, int win, RpcParams rpcParams = default)
    {
        // Only calls whose sender is the server's own client ID are accepted, so remote clients
        // cannot add test users.
        if (rpcParams.Receive.SenderClientId != NetworkManager.ServerClientId)
        {
            return;
        }

        // If the name already exists, its User row and all its score rows are removed, so the test
        // user is re-created from scratch.
        var query = _connection.Table<User>().Where(v => v.UserName == userName).FirstOrDefault();

        var scoreTables = Utility.GetSubclasses(typeof(UserGameScore));

        if (query != null)
        {

            _connection.Delete(query);
            foreach (var item in scoreTables)
            {
                // Delete works by primary key, so an instance with only UserName set is enough to
                // delete that user's row from this table.
                object old_score = Activator.CreateInstance(item);
                (old_score as UserGameScore).UserName = userName;
                _connection.Delete(old_score);
            }
        }
        // The password is the hash of the user name itself, so the test account logs in with its
        // name as password.
        _connection.Insert(new User { UserName = userName, Password = HashPassword(userName), Name = userName });
        foreach (var item in scoreTables)
        {
            // Every score table gets the same score and win count, and CalculateLevel derives the
            // level from them.
            object score_db = Activator.CreateInstance(item);
            (score_db as UserGameScore).UserName = userName;
            (score_db as UserGameScore).Name = userName;
            (score_db as UserGameScore).Score = score;
            (score_db as UserGameScore).Win = win;
            (score_db as UserGameScore).CalculateLevel();
            _connection.Insert(score_db);
        }
    }
    /// <summary>
    /// Inserts 100 accounts named "test" plus an integer from -9999 to 9998 (the int Range upper
    /// bound is exclusive), all with password "111" and a random score of 0 to 1999 per game.
    /// </summary>
    private void TestAdd100Random()
    {
        for (int i = 0; i < 100; i++)
        {
            string userName = $"test{UnityEngine.Random.Range(-9999, 9999)}";
            _connection.Insert(new User { UserName = userName, Password = HashPassword("111"), Name = userName });
            var scoreTables = Utility.GetSubclasses(typeof(UserGameScore));

            foreach (var item in scoreTables)
            {
                object score_db = Activator.CreateInstance(item);
                (score_db as UserGameScore).UserName = userName;
                (score_db as UserGameScore).Name = userName;
                (score_db as UserGameScore).Score = UnityEngine.Random.Range(0, 2000);
                _connection.Insert(score_db);
            }
        }
    }
    private void OnDisable()
    {
        // The connection exists only on the server after spawn, hence the null check.
        if (_connection != null)
            _connection.Dispose();
    }
    /// <summary>
    /// Opens or creates the database file, then makes sure the User table exists. It then rehashes
    /// any plaintext passwords and creates each missing score table, filling it with one default
    /// row per existing user. The User table has to be in place first, because the backfill reads
    /// it.
    /// </summary>
    private void MakeSureServerUserTableExist()
    {
        string filepath = System.IO.Path.Combine(Application.dataPath, DatabaseName);
        _connection = new SQLiteConnection(filepath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, false);

        Debug.Log("Final PATH: " + filepath);
        //create database
        if (!DBHasTable("User"))
        {
            _connection.CreateTable<User>();
            foreach (var aiName in new[] { "AI_1", "AI_2", "AI_3" })
            {
                // Each AI account gets the hash of a fresh random GUID that is never returned, so
                // no known password logs into it.
                _connection.Insert(new User(aiName, HashPassword(Guid.NewGuid().ToString("N")), aiName) { AI = true });
            }
        }
        // Rows without the "PBKDF2$" prefix are treated as plaintext and hashed in place. Already
        // hashed rows are skipped, so this is a no-op on later starts. ToList reads all rows
        // before any update runs.
        foreach (var user in _connection.Table<User>().ToList())
        {
            if (!user.Password.StartsWith(PasswordHashPrefix))
            {
                user.Password = HashPassword(user.Password);
                _connection.Update(user);
            }
        }
        var scoreTables = Utility.GetSubclasses(typeof(UserGameScore));
        foreach (var item in scoreTables)
        {
            //create database
            if (!DBHasTable(item.ToString()))
            {
                Debug.Log($"DB:{item.ToString()}not found,creating...");
                _connection.CreateTable(item);

                // Gives every existing account a default row in the new table so later Find calls
                // return a row.
                foreach (var user in _connection.Table<User>())
                {
                    object score_db = Activator.CreateInstance(item);
                    (score_db as UserGameScore).UserName = user.UserName;
                    (score_db as UserGameScore).Name = user.Name;
                    _connection.Insert(score_db);
                }
            }
        }
    }
    private List<string> AllAI
    {
        get
        {
            if (allAI == null)
            {
                // The AI flag is stored as the integer 1 for true.
                allAI = _connection.Query<User>("SELECT * FROM User WHERE AI=1;").Select(v=>v.UserName).ToList();
            }
            return allAI;
        }
    }
    public bool IsAI(string uName)
    {
        // Find looks up by primary key and the result is dereferenced directly, so the user must
        // exist.
        return (_connection.Find(uName, new TableMapping(typeof(User))) as User).AI;
    }
    /// <summary>
    /// Candidates are AllAI minus aiInGame. A free one is picked at random and marked in use. If
    /// all are busy, a random busy one is returned and shared without being added again. With no AI
    /// accounts at all it returns "". Example: AI_1..AI_3 with AI_2 in game gives AI_1 or AI_3.
    /// </summary>
    public string GetRandomAI()
    {
        List<string> validAI = new List<string>();
        foreach (var item in AllAI)
        {
            validAI.Add(item);
        }
        foreach (var item in aiInGame)
        {
            if (validAI.Contains(item))
            {
                validAI.Remove(item);
            }
        }


        if (validAI.Count > 0)
        {
            var r = UnityEngine.Random.Range(0, validAI.Count);
            aiInGame.Add(validAI[r]);
            return validAI[r];
        }
        else if (aiInGame.Count > 0)
        {
            return aiInGame[UnityEngine.Random.Range(0, aiInGame.Count)];
        }
        else
        {
            return "";
        }
    }
    public void ReturnAI(string uName)
    {
        // GetRandomAI adds only names that are not already present, so one Remove releases the
        // name fully.
        if (aiInGame.Contains(uName))
            aiInGame.Remove(uName);
    }
    //find a Table over database
    private bool DBHasTable(string tableName)
    {
        // Lists every table name; DatabaseInfo maps the name column of sqlite_master.
        var tables = _connection.Query<DatabaseInfo>("SELECT name FROM sqlite_master WHERE type='table';");
        foreach (var item in tables)
        {
            if (item.name == tableName)
            {
                return true;
            }
        }
        return false;
    }
    [Rpc(SendTo.Server)]
    public void ScoreChangeServerRpc(string userName, int chessGameType, int scoreChange, int win, int lose, int draw, RpcParams rpcParams = default)
    {
        //只能改自己的分数，或自己房间里AI的分数
        ulong sender = rpcParams.Receive.SenderClientId;
        // Finds the room whose player list contains the sender's client ID.
        RoomInfo room = ChessRoomManager.Instance.roomInfos.Find(v => v.players.Contains(sender));
        // True only when that room is an AI room, the target is an AI account, and the target sits
        // in one of the seats 0..maxPlayer-1.
        bool roomAI = room != null && room.isAI && GetUserInfo(userName)?.AI == true && Enumerable.Range(0, room.maxPlayer).Any(i => room.GetName(i) == userName);
        // The sender must be logged in and must either be the target user or be changing the score
        // of an AI seated in its own room.
        if (!ChessRoomManager.Instance.userIdToUserName.TryGetValue(sender, out string senderName) || (senderName != userName && !roomAI))
        {
            return;
        }
        ScoreChange(userName, chessGameType, scoreChange, win, lose, draw);
    }
    /// <summary>
    /// Has no sender check of its own; callers such as ScoreChangeServerRpc and
    /// ClearNegScoreServerRpc do the checking. The int is cast to ChessGameType, and its name
    /// selects the table "UserGameScore_" plus that name. The row is copied into a fresh instance,
    /// the deltas are added, the level is recalculated, and the row is replaced. Example: Score
    /// 100, change -20, lose 1 gives Score 80 and Lose+1. A missing row makes it return silently.
    /// </summary>
    public void ScoreChange(string userName, int chessGameType, int scoreChange, int win, int lose, int draw)
    {
        var gameType = ((ChessGameType)chessGameType).ToString();
        var scoreTables = Utility.GetSubclasses(typeof(UserGameScore));
        foreach (var item in scoreTables)
        {
            if (item.Name == ("UserGameScore_" + gameType))
            {
                var target = _connection.Find(userName, new TableMapping(item)) as UserGameScore;
                if (target == null)
                {
                    return;
                }
                object obj = Activator.CreateInstance(item);
                (obj as UserGameScore).Copy(target);
                (obj as UserGameScore).Score += scoreChange;
                (obj as UserGameScore).Win += win;
                (obj as UserGameScore).Lose += lose;
                (obj as UserGameScore).Draw += draw;
                (obj as UserGameScore).CalculateLevel();

                // The row is replaced by delete then insert of the modified copy, keyed by the
                // same UserName.
                _connection.Delete(target);
                _connection.Insert(obj);
                Debug.Log("Score Change:" + userName + ":" + scoreChange);
            }
        }

    }
    /* ---------------- 登录 ---------------- */
    [Rpc(SendTo.Server)]
    public void TryLoginServerRpc(ulong user, string userName, string password, RpcParams rpcParams = default)
    {
        // The claimed client ID must match the real sender, so one client cannot log in for
        // another.
        if (user != rpcParams.Receive.SenderClientId)
        {
            return;
        }
        // One session per account: a name already mapped to any client ID is refused.
        if (ChessRoomManager.Instance.userIdToUserName.ContainsValue(userName))
        {
            LoginResultClientRpc(false, "用户在线中", "", "", "", RpcTarget.Single(user, RpcTargetUse.Temp));
            return;
        }
        var query = _connection.Table<User>().Where(v => v.UserName == userName).FirstOrDefault();
        //用户名检测
        if (query != null)
        {
            //密码检测
            if (VerifyPassword(query.Password, password))
            {
                // An existing mapping for this client ID is left as it is.
                if (!ChessRoomManager.Instance.userIdToUserName.ContainsKey(user))
                {
                    ChessRoomManager.Instance.userIdToUserName.Add(user, userName);
                }
                // Echoes back the password the client sent, not the stored hash.
                LoginResultClientRpc(true, "", query.UserName, password, query.Name, RpcTarget.Single(user, RpcTargetUse.Temp));
                return;
            }
            else
            {
                LoginResultClientRpc(false, "密码错误", "", "", "", RpcTarget.Single(user, RpcTargetUse.Temp));
                return;
            }
        }
        else
        {
            LoginResultClientRpc(false, "用户名不存在", "", "", "", RpcTarget.Single(user, RpcTargetUse.Temp));
            return;
        }
    }
    [Rpc(SendTo.SpecifiedInParams)]
    public void LoginResultClientRpc(bool success, string info, string username = "", string password = "", string name = "", RpcParams user = default)
    {
        // Runs only on the client named in the RpcParams and wraps the reply fields in a User.
        LoginCallback?.Invoke(success, info, new User(username, password, name));
    }

    [Rpc(SendTo.Server)]
    public void ExitLoginServerRpc(ulong user, RpcParams rpcParams = default)
    {
        // A client can only clear its own login mapping.
        if (user == rpcParams.Receive.SenderClientId && ChessRoomManager.Instance.userIdToUserName.ContainsKey(user))
        {
            ChessRoomManager.Instance.userIdToUserName.Remove(user);
        }
    }

    [Rpc(SendTo.Server)]
    public void SingleModeTimerServerRpc(ulong user, int chessGameType, int timeAdd, RpcParams rpcParams = default)
    {
        // Requires the sender to match the claimed ID and to be logged in; the user name comes
        // from the mapping, not from the caller.
        if (user != rpcParams.Receive.SenderClientId || !ChessRoomManager.Instance.userIdToUserName.ContainsKey(user))
        {
            return;
        }
        string userName = ChessRoomManager.Instance.userIdToUserName[user];
        var gameName = ((ChessGameType)chessGameType).ToString();

        var scoreTables = Utility.GetSubclasses(typeof(UserGameScore));
        foreach (var item in scoreTables)
        {
            if (item.Name == ("UserGameScore_" + gameName))
            {
                var target = _connection.Find(userName, new TableMapping(item)) as UserGameScore;
                if (target == null)
                {
                    return;
                }
                object obj = Activator.CreateInstance(item);
                var score = obj as UserGameScore;
                score.Copy(target);
                score.singlePlayerModeMinutes += timeAdd;

                // Minutes needed per point grow with level: over 60 up to level 10, over 120 up to
                // 18, over 240 up to 21, and over 480 beyond that. The comparison is strict, and
                // at most one point is awarded per call, with the surplus carried over. Example:
                // level 5, 50 stored, timeAdd 15 gives 65, so 5 minutes remain and Score+1.
                if (score.level <= 10)
                {
                    if (score.singlePlayerModeMinutes > 60)
                    {
                        score.singlePlayerModeMinutes -= 60;
                        score.Score++;
                        Debug.Log("SingleModeScore+" + userName);
                    }
                }
                else if (score.level <= 18)
                {
                    if (score.singlePlayerModeMinutes > 120)
                    {
                        score.singlePlayerModeMinutes -= 120;
                        score.Score++;
                        Debug.Log("SingleModeScore+" + userName);
                    }
                }
                else if (score.level <= 21)
                {
                    if (score.singlePlayerModeMinutes > 240)
                    {
                        score.singlePlayerModeMinutes -= 240;
                        score.Score++;
                        Debug.Log("SingleModeScore+" + userName);
                    }
                }
                else
                {
                    if (score.singlePlayerModeMinutes > 480)
                    {
                        score.singlePlayerModeMinutes -= 480;
                        score.Score++;
                        Debug.Log("SingleModeScore+" + userName);
                    }
                }
                _connection.Delete(target);
                _connection.Insert(obj);
            }
        }
    }
    /// <summary>
    /// Starting number for generated names of the form "V" plus the number. It is static and
    /// updated after each success, so later searches begin at the last number used.
    /// </summary>
    public static int autoRegisterIndex = 10000001;
    [Rpc(SendTo.Server)]
    public void AutoRegisterServerRpc(ulong user)
    {
        int i;
        // Searches up to 99999998; if no free name is found, no reply is sent.
        for (i = autoRegisterIndex; i < 99999999; i++)
        {
            string name = $"V{i}";
            var query = _connection.Table<User>().Where(v => v.UserName == name).FirstOrDefault();
            var query2 = _connection.Table<User>().Where(v => v.Name == name).FirstOrDefault();
            // A generated name must be free both as UserName and as display Name.
            if (query == null && query2 == null)
            {
                // The plaintext password is sent to the client once; only its hash is stored.
                string newRandomPW = GenerateRandomPassword(8);
                _connection.Insert(new User { UserName = name, Password = HashPassword(newRandomPW), Name = name });
                var scoreTables = Utility.GetSubclasses(typeof(UserGameScore));
                foreach (var item in scoreTables)
                {
                    object score_db = Activator.CreateInstance(item);
                    (score_db as UserGameScore).UserName = name;
                    (score_db as UserGameScore).Name = name;
                    _connection.Insert(score_db);
                }
                autoRegisterIndex = i;
                AutoRegisterResultClientRpc(true, name, newRandomPW, RpcTarget.Single(user, RpcTargetUse.Temp));
                break;
            }
        }
    }
    [Rpc(SendTo.SpecifiedInParams)]
    public void AutoRegisterResultClientRpc(bool success, string userName, string password, RpcParams user)
    {
        AutoRegisterCallback?.Invoke(success, userName, password);
    }
    /// <summary>
    /// Each character is drawn uniformly from the 36-symbol alphabet with a cryptographic RNG.
    /// </summary>
    private static string GenerateRandomPassword(int length)
    {
        const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
        System.Text.StringBuilder password = new System.Text.StringBuilder(length);
        for (int i = 0; i < length; i++)
        {
            int index = System.Security.Cryptography.RandomNumberGenerator.GetInt32(chars.Length);
            password.Append(chars[index]);
        }
        return password.ToString();
    }
    /// <summary>
    /// Stored form is "PBKDF2$" + base64 salt + "$" + base64 hash: PBKDF2-SHA256, 100000
    /// iterations, 32-byte output.
    /// </summary>
    private const string PasswordHashPrefix = "PBKDF2$";
    private const int PasswordHashIterations = 100000;
    private static byte[] Pbkdf2(string password, byte[] salt)
    {
        return System.Security.Cryptography.Rfc2898DeriveBytes.Pbkdf2(password, salt, PasswordHashIterations, System.Security.Cryptography.HashAlgorithmName.SHA256, 32);
    }
    private static string HashPassword(string password)
    {
        // A fresh 16-byte salt per call means the same password never hashes to the same string
        // twice.
        byte[] salt = System.Security.Cryptography.RandomNumberGenerator.GetBytes(16);
        return PasswordHashPrefix + Convert.ToBase64String(salt) + "$" + Convert.ToBase64String(Pbkdf2(password, salt));
    }
    private static bool VerifyPassword(string stored, string password)
    {
        // Base64 contains no '$', so a well-formed value splits into exactly three parts: prefix
        // word, salt and hash. Anything else fails verification.
        string[] parts = stored.Split('$');
        if (parts.Length != 3 || !stored.StartsWith(PasswordHashPrefix))
        {
            return false;
        }
        // FixedTimeEquals takes the same time wherever the first differing byte is.
        return System.Security.Cryptography.CryptographicOperations.FixedTimeEquals(Pbkdf2(password, Convert.FromBase64String(parts[1])), Convert.FromBase64String(parts[2]));
    }

    /* ---------------- 注册 ---------------- */
    [Rpc(SendTo.Server)]
    public void TryRegisterServerRpc(ulong user, string userName, string password, string name)
    {
        // User name uniqueness is checked before display name uniqueness, so when both clash the
        // user-name message is sent.
        var query = _connection.Table<User>().Where(v => v.UserName == userName).FirstOrDefault();
        var query2 = _connection.Table<User>().Where(v => v.Name == name).FirstOrDefault();
        //用户名检测
        if (query != null)
        {
            RegisterResultClientRpc(false, "用户名已存在", RpcTarget.Single(user, RpcTargetUse.Temp));
            return;
        }
        else if (query2 != null)
        {
            RegisterResultClientRpc(false, "昵称已存在", RpcTarget.Single(user, RpcTargetUse.Temp));
            return;
        }
        // Only the hash is stored, and each score table then gets a default row for the new
        // account.
        _connection.Insert(new User { UserName = userName, Password = HashPassword(password), Name = name });

        var scoreTables = Utility.GetSubclasses(typeof(UserGameScore));
        foreach (var item in scoreTables)
        {
            object score_db = Activator.CreateInstance(item);
            (score_db as UserGameScore).UserName = userName;
            (score_db as UserGameScore).Name = name;
            _connection.Insert(score_db);
        }
        RegisterResultClientRpc(true, "注册成功", RpcTarget.Single(user, RpcTargetUse.Temp));
    }
    [Rpc(SendTo.SpecifiedInParams)]
    public void RegisterResultClientRpc(bool success, string info, RpcParams user)
    {
        RegisterCallback?.Invoke(success, info);
    }

    /* ---------------- 删除 ---------------- */
    [Rpc(SendTo.Server)]
    public void DeleteUserServerRpc(ulong user, string userName, string password)
    {
        // Result text and success flag both come from DeleteUser and are relayed to the requesting
        // client.
        bool success = DeleteUser(userName, password, out string res);
        DeleteUserResultClientRpc(success, res, RpcTarget.Single(user, RpcTargetUse.Temp));
    }

    bool DeleteUser(string userName, string password, out string res)
    {
        // Deletes the User row and every score row by primary key, using instances that carry only
        // the user name.
        void del(string u)
        {
            _connection.Delete(new User { UserName = u });
            var scoreTables = Utility.GetSubclasses(typeof(UserGameScore));
            foreach (var item in scoreTables)
            {
                object obj = Activator.CreateInstance(item);
                (obj as UserGameScore).UserName = u;
                _connection.Delete(obj);
            }
        }
        var query = _connection.Table<User>().Where(v => v.UserName == userName).FirstOrDefault();
        // With the admin code, the argument is tried as UserName first and then as display Name;
        // otherwise the account must exist and its password must verify.
        if (password == adminCode)
        {
            if (query == null)
            {
                var query2 = _connection.Table<User>().Where(v => v.Name == userName).FirstOrDefault();
                if (query2 != null)
                {
                    del(query2.UserName);
                    //Deleted user:
                    res = "删除成功";
                    return true;
                }
                else
                {
                    //User not exist
                    res = "用户不存在";
                    return false;
                }
            }
            else
            {
                del(query.UserName);
                //Deleted user:
                res = "删除成功";
                return true;
            }
        }
        else
        {
            if (query == null)
            {
                //User not exist
                res = "用户不存在";
                return false;
            }
            else
            {
                if (VerifyPassword(query.Password, password))
                {
                    del(query.UserName);
                    //Deleted user:
                    res = "删除成功";
                    return true;
                }
                else
                {
                    //Wrong password
                    res = "密码错误";
                    return false;
                }
            }
        }
    }

    [Rpc(SendTo.SpecifiedInParams)]
    public void DeleteUserResultClientRpc(bool success, string info, RpcParams user)
    {
        DeleteCallback?.Invoke(success, info);
    }

    public User GetUserInfo(string userName)
    {
        // Returns null when no such account exists; the returned row includes the stored password
        // hash.
        return _connection.Table<User>().Where(v => v.UserName == userName).FirstOrDefault();
    }
    [Rpc(SendTo.SpecifiedInParams)]
    public void Rank100ClientRpc(string scoresJ, string myScore, RpcParams user)
    {
        // Both JSON payloads are deserialized as the UserGameScore base type.
        var scores = JArray.ParseString(scoresJ).Deserialize<UserGameScore[]>().ToList();
        Rank100Callback?.Invoke(scores, JSON.ParseString(myScore).Deserialize<UserGameScore>());
    }
    [Rpc(SendTo.Server)]
    public void Rank100RequestServerRpc(ulong user, ChessGameType type, RpcParams rpcParams = default)
    {
        // Requires the sender to match the claimed ID and to be logged in; the name used for the
        // caller's own row comes from the login mapping.
        if (user != rpcParams.Receive.SenderClientId || !ChessRoomManager.Instance.userIdToUserName.TryGetValue(user, out string userName))
        {
            return;
        }
        // First throws if no score table matches the game type's name.
        var table = Utility.GetSubclasses(typeof(UserGameScore)).First(v => v.Name == "UserGameScore_" + type);
        // Only the table name, taken from a reflected type name, is put into the SQL text; the
        // 100-row limit is bound as a parameter. Rows come back highest Score first.
        var best = _connection.Query(new TableMapping(table), $"SELECT * FROM {table.Name} ORDER BY Score DESC LIMIT ?", 100);
        // GetUserGameScore may insert a default row for the caller if none exists yet.
        Rank100ClientRpc(JArray.Serialize(best).CreateString(), JSON.Serialize(GetUserGameScore(type, userName)).CreateString(),
            RpcTarget.Single(user, RpcTargetUse.Temp));
    }
    [Rpc(SendTo.Server)]
    public void ClearNegScoreServerRpc(ulong user, ChessGameType type, RpcParams rpcParams = default)
    {
        if (user != rpcParams.Receive.SenderClientId || !ChessRoomManager.Instance.userIdToUserName.TryGetValue(user, out string userName))
        {
            return;
        }
        var score = GetUserGameScore(type, userName);
        // Adds the negated score so the total lands at exactly zero: Score -35 gets +35.
        // ScoreChange also recalculates the level.
        if (score != null && score.Score < 0)
        {
            ScoreChange(userName, (int)type, -score.Score, 0, 0, 0);
        }
    }
    /// <summary>
    /// Returns null if the account or a matching table is missing. If the account exists but has no
    /// row for this game, a default row is inserted and returned.
    /// </summary>
    public UserGameScore GetUserGameScore(ChessGameType type, string userName)
    {
        string gameName = type.ToString();
        var scoreTables = Utility.GetSubclasses(typeof(UserGameScore));

        User user = _connection.Find(userName, new TableMapping(typeof(User))) as User;
        if (user == null)
        {
            return null;
        }

        foreach (var item in scoreTables)
        {
            if (item.Name == ("UserGameScore_" + gameName))
            {
                var scoreData = _connection.Find(userName, new TableMapping(item)) as UserGameScore;
                if (scoreData == null)//not found, generate.
                {
                    object obj = Activator.CreateInstance(item);
                    (obj as UserGameScore).UserName = userName;
                    (obj as UserGameScore).Name = user.Name;
                    _connection.Insert(obj);
                    return obj as UserGameScore;
                }
                else
                {
                    return scoreData;
                }
            }
        }
        return null;
    }
   
}
