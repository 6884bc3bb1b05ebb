/*
 * Component storing a Campaign, SeasonsGreetings by default, with a very early execution order.
 */
using UnityEngine;

[AddComponentMenu(" Campaign Split Identifier")]
[DefaultExecutionOrder(-9999)]
public class CampaignSplitIdentifier : MonoBehaviour
{
    public Campaign Campaign = Campaign.SeasonsGreetings;
}
