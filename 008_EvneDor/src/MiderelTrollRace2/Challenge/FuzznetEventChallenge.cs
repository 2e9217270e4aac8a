/*
 * Event challenge that adds a start and an end time, each kept as a 64-bit epoch value. Both are
 * written and read under keys matching the field names, and the getters turn them into DateTime
 * values on demand.
 */
using System;
using System.Collections.Generic;

namespace EvneDor.MiderelTrollRace2.Challenge
{
public class FuzznetEventChallenge : SelnorelChallengeBasic 
{
	#region Constructor
	public FuzznetEventChallenge(): base()
	{
    }
    #endregion // Constructor

	#region SerialisationProperties
	protected override void SerialiseMembers(Dictionary<string, System.Object> json)
	{
		base.SerialiseMembers (json);
		json["$classname"] = "EvneDor.MiderelTrollRace2.Challenge.SelnorelEventChallenge";
		json["m_StartTime"] = m_StartTime;
		json["m_EndTime"] = m_EndTime;
	}    
        
	public override void Deserialise(Dictionary<string, System.Object> json)
	{
		m_StartTime = SafeDeserialisation.GetValueOrDefault<System.Int64>(json, "m_StartTime");
		m_EndTime = SafeDeserialisation.GetValueOrDefault<System.Int64>(json, "m_EndTime");
		base.Deserialise(json);
	}
	#endregion // SerialisationProperties
	
	/// <summary>
	/// Converts through FuzzNetTime.EpochToDateTime with false as the second argument, the same
	/// call GetEndTime makes for m_EndTime.
	/// </summary>
	public DateTime GetStartTime()
	{
		return FuzzNetTime.EpochToDateTime(m_StartTime, false);
	}

	public DateTime GetEndTime()
	{
		return FuzzNetTime.EpochToDateTime(m_EndTime, false);
	}

	#region MemberFields
	public System.Int64 m_StartTime;
	public System.Int64 m_EndTime;

	#endregion // MemberFields
}

} // namespace EvneDor.MiderelTrollRace2.Challenge
