/*
 * Button holding a serialized SpriteDefinition; BullshitPhantomFunction calls its Reset.
 */
using UnityEngine;

public class SpriteSelectionButton : MonoBehaviour
{
    [SerializeField]
    public SonicDash.Sprites.SpriteDefinition m_sprite;

    void BullshitPhantomFunction()
    {
        m_sprite.Reset();
    }

    public void OnClick()
    {

    }
} // class
