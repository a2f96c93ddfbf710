/*
 * Keeps eight per-day prize totals and eight day labels as public fields hidden from the
 * Inspector, fills them from DailyLoginBonusManager and the localized day label, and passes claim
 * requests to that same manager. Until SetAllDailyPrizeTotals runs, the fields hold their
 * serialized or default values.
 */
using UnityEngine;
using System;
using Lorsalio.Localisation;
using SonicDash.Player;

public class DailyLoginBonusPage : MonoBehaviour
{
    /// <summary>
    /// Prize totals for days one to eight; the attribute gives each a default of 10000 until
    /// SetAllDailyPrizeTotals overwrites it from the manager.
    /// </summary>
    [HideInInspector]
    [DefaultPropertyValue(10000)]
    public int m_prizeTotalDay1;
    [HideInInspector]
    [DefaultPropertyValue(10000)]
    public int m_prizeTotalDay2;
    [HideInInspector]
    [DefaultPropertyValue(10000)]
    public int m_prizeTotalDay3;
    [HideInInspector]
    [DefaultPropertyValue(10000)]
    public int m_prizeTotalDay4;
    [HideInInspector]
    [DefaultPropertyValue(10000)]
    public int m_prizeTotalDay5;
    [HideInInspector]
    [DefaultPropertyValue(10000)]
    public int m_prizeTotalDay6;
    [HideInInspector]
    [DefaultPropertyValue(10000)]
    public int m_prizeTotalDay7;
    [HideInInspector]
    [DefaultPropertyValue(10000)]
    public int m_prizeTotalDay8;


    /// <summary>
    /// Day labels; each default reads "Day N" until SetAllDailyPrizeTotals replaces it with the
    /// localized text.
    /// </summary>
    [HideInInspector]
    [DefaultPropertyValue("Day 1")]
    public string m_prizeLableDay1;
    [HideInInspector]
    [DefaultPropertyValue("Day 2")]
    public string m_prizeLableDay2;
    [HideInInspector]
    [DefaultPropertyValue("Day 3")]
    public string m_prizeLableDay3;
    [HideInInspector]
    [DefaultPropertyValue("Day 4")]
    public string m_prizeLableDay4;
    [HideInInspector]
    [DefaultPropertyValue("Day 5")]
    public string m_prizeLableDay5;
    [HideInInspector]
    [DefaultPropertyValue("Day 6")]
    public string m_prizeLableDay6;
    [HideInInspector]
    [DefaultPropertyValue("Day 7")]
    public string m_prizeLableDay7;
    [HideInInspector]
    [DefaultPropertyValue("Day 8")]
    public string m_prizeLableDay8;

    public void ClaimBonuses()
    {
        DailyLoginBonusManager.Instance.ClaimBonuses();
    }

    /// <summary>
    /// Setups Total reward HL Text components
    /// </summary>
    public void SetAllDailyPrizeTotals()
    {
        // The localized LABEL_DAY_NUMBER text is used as a format string with the day number as
        // argument {0}; text without {0} gives the same label for every day.
        m_prizeLableDay1 = String.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_DAY_NUMBER), 1);
        m_prizeLableDay2 = String.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_DAY_NUMBER), 2);
        m_prizeLableDay3 = String.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_DAY_NUMBER), 3);
        m_prizeLableDay4 = String.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_DAY_NUMBER), 4);
        m_prizeLableDay5 = String.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_DAY_NUMBER), 5);
        m_prizeLableDay6 = String.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_DAY_NUMBER), 6);
        m_prizeLableDay7 = String.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_DAY_NUMBER), 7);
        m_prizeLableDay8 = String.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_DAY_NUMBER), 8);


        // Day N reads index N-1 of the returned array; SetTotal handles arrays shorter than eight.
        int[] totals = DailyLoginBonusManager.Instance.GetDailyPrizeTotals();
        SetTotal(ref m_prizeTotalDay1, totals, 0);
        SetTotal(ref m_prizeTotalDay2, totals, 1);
        SetTotal(ref m_prizeTotalDay3, totals, 2);
        SetTotal(ref m_prizeTotalDay4, totals, 3);
        SetTotal(ref m_prizeTotalDay5, totals, 4);
        SetTotal(ref m_prizeTotalDay6, totals, 5);
        SetTotal(ref m_prizeTotalDay7, totals, 6);
        SetTotal(ref m_prizeTotalDay8, totals, 7);
    }

    /// <summary>
    /// Writes only when index is inside the array, so with five totals, days six to eight keep the
    /// value they held before.
    /// </summary>
    private void SetTotal(ref int total, int[] dailyPrizeTotals, int index)
    {
        if (index < dailyPrizeTotals.Length)
        {
            total = dailyPrizeTotals[index];
        }
    }

}
