/*
 * Handles login, registration, automatic registration, account deletion and logout through
 * DBManager server RPCs. Each request checks and sets isWaitingServer, subscribes one callback to
 * the matching DBManager event, and sends the RPC with the local client id. The callback shows the
 * result, clears the flag and unsubscribes itself, so one request runs at a time and each callback
 * handles only its own reply. A successful login stores the user in User.localUser, raises OnLogin
 * and saves the credentials in PlayerPrefs to prefill the fields.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuLogin : MonoBehaviour
{
    public InputField input_userName, input_password;
    public Button btn_login, btn_exitLogin, btn_delete_delete;
    public UnityEvent OnLogin;

    public GameObject panel_register;
    public GameObject panel_login;
    public GameObject panel_autoRegister;

    //注册信息输入与注册
    public InputField input_register_userName, input_register_password, input_register_name;
    public Button btn_register_register, btn_autoRegister;

    public GameObject panel_info;
    public GameObject panel_delete;
    public InputField input_delete_userName, input_delete_password;
    public GameObject panel_deleteConfirm;
    bool isWaitingServer;
    User tempUser;
    void Start()
    {
        // User.localUser is static and outlives scene loads, so an existing login goes straight to
        // the post-login state.
        if(User.localUser!=null)
        {
            OnLogin?.Invoke();
        }
        // Prefilled from the last successful login; both fields are empty when nothing is stored.
        input_userName.text = PlayerPrefs.GetString("LastUserName", "");
        input_password.text = PlayerPrefs.GetString("LastPassword", "");
        btn_login.onClick.AddListener(() =>
        {
            if (isWaitingServer) return;
            string userName = input_userName.text;
            string password = input_password.text;
            if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(userName)) return;
            isWaitingServer = true;

            tempUser = new User();
            DBManager.Instance.LoginCallback += LoginCallback;
            DBManager.Instance.TryLoginServerRpc(NetworkManager.Singleton.LocalClientId, userName, password);
        });

        btn_autoRegister.onClick.AddListener(() =>
        {
            if (isWaitingServer) return;
            isWaitingServer = true;
            DBManager.Instance.AutoRegisterCallback += AutoRegisterCallback;
            DBManager.Instance.AutoRegisterServerRpc(NetworkManager.Singleton.LocalClientId);
        });

        btn_register_register.onClick.AddListener(() =>
        {
            if (isWaitingServer) return;
            string userName = input_register_userName.text;
            string password = input_register_password.text;
            string nickname = input_register_name.text;
            if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(nickname))
                return;

            // Length comes from Utility.Text_Length, not string.Length. Either name over 12 is
            // rejected before any request is sent.
            if (Utility.Text_Length(userName) > 12 ||
                Utility.Text_Length(nickname) > 12)
            {
                ShowInfo("用户名或昵称过长");
                return;
            }

            isWaitingServer = true;
            DBManager.Instance.RegisterCallback += RegisterCallback;
            DBManager.Instance.TryRegisterServerRpc(NetworkManager.Singleton.LocalClientId, userName, password, nickname);

        });
        // Logout waits for no reply: the server is told, localUser is cleared and scene index 1 is
        // loaded.
        btn_exitLogin.onClick.AddListener(() =>
        {
            DBManager.Instance.ExitLoginServerRpc(NetworkManager.Singleton.LocalClientId);
            User.localUser = null;
            SceneManager.LoadScene(1);
        });

        // The first Button under the confirm panel performs the deletion. It reads the delete
        // fields again at click time.
        panel_deleteConfirm.GetComponentsInChildren<Button>()[0].onClick.AddListener(() =>
        {
            if (isWaitingServer) return;
            panel_deleteConfirm.gameObject.SetActive(false);
            isWaitingServer = true;
            DBManager.Instance.DeleteCallback += DeleteCallback;
            DBManager.Instance.DeleteUserServerRpc(NetworkManager.Singleton.LocalClientId, input_delete_userName.text, input_delete_password.text);
        });
        // Only opens the confirmation panel; nothing is sent until it is confirmed.
        btn_delete_delete.onClick.AddListener(() =>
        {
            string userName = input_delete_userName.text;
            if (string.IsNullOrEmpty(input_delete_password.text) || string.IsNullOrEmpty(userName))
                return;
            panel_deleteConfirm.SetActive(true);
        });
    }

    private void AutoRegisterCallback(bool success, string userName, string password)
    {
        if (success)
        {
            panel_autoRegister.SetActive(true);
            panel_login.SetActive(false);
            // These child paths must exist under panel_autoRegister. The generated user name also
            // serves as the nickname and is copied into the login fields so the user can log in at
            // once.
            panel_autoRegister.transform.Find("GameObject/Username").GetComponent<Text>().text = userName;
            panel_autoRegister.transform.Find("GameObject/Password").GetComponent<Text>().text = password;
            panel_autoRegister.transform.Find("GameObject/Nickname").GetComponent<Text>().text = userName;
            input_userName.text = userName;
            input_password.text = password;
        }
        // The flag and subscription are reset whether or not registration succeeded; a failure
        // shows nothing.
        isWaitingServer = false;
        DBManager.Instance.AutoRegisterCallback -= AutoRegisterCallback;
    }
    private void DeleteCallback(bool success, string message)
    {
        isWaitingServer = false;
        ShowInfo(message);
        DBManager.Instance.DeleteCallback -= DeleteCallback;
    }
    private void LoginCallback(bool success, string message, User u)
    {
        if (success)
        {
            User.localUser = u;
            OnLogin?.Invoke();
            // Credentials are saved only after the server accepts them, taken from the input
            // fields as they are when the reply arrives.
            PlayerPrefs.SetString("LastUserName", input_userName.text);
            PlayerPrefs.SetString("LastPassword", input_password.text);
        }
        else
        {
            ShowInfo(message);
        }
        isWaitingServer = false;
        DBManager.Instance.LoginCallback -= LoginCallback;
    }
    private void RegisterCallback(bool success,string message)
    {
        ShowInfo(message);
        isWaitingServer = false;
        DBManager.Instance.RegisterCallback -= RegisterCallback;
    }
    
    void ShowInfo(string info)
    {
        panel_info.SetActive(true);
        panel_info.GetComponentInChildren<Text>().text = info;
    }
}
