/*
 * xUnit tests check NMEA checksum validation, and check that RMC and ZDA parsing yields UTC times.
 * They also check that parsing refuses empty or malformed fields and leaves the ref value
 * untouched.
 */
using System;
using GPS2BlueA201;
using Xunit;

/// <summary>The sentence checks that setting the clock rests on.</summary>
public class NmeaInterpreterTests
{
	[Theory]
	[InlineData("$GPZDA,123520.00,14,05,2026,00,00*67", true)]
	[InlineData("$GPZDA,123520.00,14,05,2026,00,00*68", false)]
	[InlineData("$GPZDA,123520.00,14,05,2026,00,00", false)]
	public void ChecksumIsTheXorBetweenDollarAndStar(string sentence, bool valid)
	{
		Assert.Equal(valid, NmeaInterpreter.IsValid(sentence));
	}

	[Fact]
	public void RmcAndZdaGiveUtcTime()
	{
		DateTime dt = DateTime.MinValue;
		// The RMC date field 311226 reads as day, month and two-digit year, giving 31 December
		// 2026. The time fraction .50 becomes 500 ms.
		Assert.True(NmeaInterpreter.ParseGPRMC("$GPRMC,235959.50,A,4807.0380,N,01131.0000,E,022.4,084.4,311226,003.1,W,A*2F", ref dt));
		Assert.Equal(new DateTime(2026, 12, 31, 23, 59, 59, 500, DateTimeKind.Utc), dt);
		Assert.Equal(DateTimeKind.Utc, dt.Kind);
		Assert.True(NmeaInterpreter.ParseGPZDA("$GPZDA,010203,01,02,2027,00,00*6E", ref dt));
		Assert.Equal(new DateTime(2027, 2, 1, 1, 2, 3, DateTimeKind.Utc), dt);
	}

	[Fact]
	public void MissingOrMalformedTimeIsRefused()
	{
		DateTime dt = DateTime.MinValue;
		Assert.False(NmeaInterpreter.ParseGPRMC("$GPRMC,,V,,,,,,,,,,N*53", ref dt));
		// Date 321326 gives day 32 of month 13, so parsing must fail even though the time field is
		// well formed.
		Assert.False(NmeaInterpreter.ParseGPRMC("$GPRMC,123519,A,4807.038,N,01131.000,E,022.4,084.4,321326,003.1,W*6A", ref dt));
		Assert.False(NmeaInterpreter.ParseGPZDA("$GPZDA,12a519,14,05,2026*00", ref dt));
		// After three refused parses, dt must still hold its starting value.
		Assert.Equal(DateTime.MinValue, dt);
	}
}
