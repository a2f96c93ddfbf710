using UnityEngine;
using SonicDash.Player;
using SonicDash.Inventory;
using Reward = SonicDash.Inventory.Reward;

public class DailyLoginBonus : MonoBehaviour
{
    private int m_order = 0;
    private Reward[] m_rewards;

    /// <summary>
    /// The day on which this DailyLoginBonus will be claimed
    /// </summary>
    public int Order
    {
        get { return m_order; }
        private set { m_order = value; }
    }

    /// <summary>
    /// The rewards that will be claimed on dialy login bonus claim day
    /// </summary>
    public Reward[] Rewards
    {
        get
        {
            return m_rewards;
        }

        private set
        {
            m_rewards = value;
        }
    }

    /// <summary>
    /// Use this for initialization
    /// </summary>
    public void Start()
    {
        // The bonus is registered with the manager only if its name gives a day number and the
        // object carries at least one Reward. Otherwise Order stays 0 and it is never added.
        int order = 0;
        if (GetOrderFromName(ref order))
        {
            m_order = order;

            // Get the Components in the gameobject
            m_rewards = gameObject.GetComponents<Reward>();

            if( m_rewards.Length > 0)
            {
                 DailyLoginBonusManager.Instance.Add(this);
            }
        }
    }

    /// <summary>
    /// Get order number, or day number from name format : "_#" e.g "DLV_1" 
    /// </summary>
    private bool GetOrderFromName(ref int order)
    {
        // Uses the first underscore, and all text after it must be an integer. "DLV_1" gives 1,
        // and "DLV_" returns false. "A_B_3" makes Convert.ToInt32 throw FormatException.
        string name = gameObject.name;
        int orderCharIndex = name.IndexOf("_");

        if ((orderCharIndex > -1) && ((orderCharIndex+1) < name.Length) )
        {
            string orderString = name.Substring(orderCharIndex+1);
            order = System.Convert.ToInt32(orderString);
            return true;
        }

        return false;
    }

}
