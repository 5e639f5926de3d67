/*
 * Plain data record for a discount offer; its defaults give Life 7200 and ExtraLife 1800.
 */
using System;
using Newtonsoft.Json;

namespace DRARITEC.DormeNo.Model
{
	public class DiscountOfferInfo
	{
		public DateTime StartTime;
		public DateTime StopTime;
		public float Life = 60 * 60 * 2;
		public float ExtraLife = 60 * 30;
		public int CurrentCooldown;
		public bool InCooldown;
		public int CooldownFrom = 5;
		public int CooldownTo = 8;
		public int DaysToShow = 4;
	}
}
