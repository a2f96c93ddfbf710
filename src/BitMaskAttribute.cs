/*
 * Inspector property attribute that keeps a Type in m_propType for a drawer to read.
 */
using System;
using UnityEngine;

public class BitMaskAttribute : PropertyAttribute 
{
	public Type m_propType;
	public BitMaskAttribute(Type aType) 
	{
		m_propType = aType;
	}
}
