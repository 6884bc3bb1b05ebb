using System;

/// <summary>
/// An option whose stored value is text, the counterpart of StandardOptionSelectorOption.
/// </summary>
[Serializable]
public class StringOptionSelectorOption
{
	public string name;
	public string value;
}
