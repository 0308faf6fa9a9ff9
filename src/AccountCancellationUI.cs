/*
 * A small dialog whose two close buttons hide it and whose confirm button asks the manager to
 * remove the account, only for a logged-in user; guests get a toast instead.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AccountCancellationUI : MonoBehaviour
{
    public Button closeBtn;
    public Button closeBigBtn;
    public Button accountCancellationBtn;
    
    void Start()
    {
        closeBtn.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
        });
        closeBigBtn.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
        });
        accountCancellationBtn.onClick.AddListener(() =>
        {
            AccountCancellation();
        });
    }

    /// <summary>
    /// Nothing here hides the dialog after RemoveAccount is called.
    /// </summary>
    void AccountCancellation()
    {
        Debug.Log("-------------------AccountCancellation");
        if (MySentManager.GetInstance().IsLogin())
        {
            MySentManager.GetInstance().RemoveAccount();
        }
        else
        {
            GameCtrl.GetInstance().OpenToastUI("游客，不能注销账号","");
        }
    }
}
