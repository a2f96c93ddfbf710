/*
 * Unity property attribute that keeps the type passed to its constructor in m_propType.
 */
using System;
using UnityEngine;

public class BitMaskNonFlagsAttribute : PropertyAttribute
{
	public Type m_propType;

	public BitMaskNonFlagsAttribute(Type aType)
	{
		this.m_propType = aType;
	}
}
