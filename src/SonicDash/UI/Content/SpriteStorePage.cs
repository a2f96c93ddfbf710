/*
 * Menu page with no members beyond those inherited from MenuPage.
 */
using UnityEngine;
using SonicDash.Vip;
using Lorsalio.Localisation;

namespace SonicDash.UI.Content
{
    public class SpriteStorePage : MenuPage
    {


    } // class
} // namespace
