/* Stand-in for the GPS Intermediate Driver's gpsapi library. The position comes from the
 * environment variable GPSAPI_POSITION: "latitude,longitude,satellites in view,satellites used",
 * latitude and longitude as the driver gives them. Without it the device can't be opened. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define GPS_VALID_LATITUDE 0x2
#define GPS_VALID_LONGITUDE 0x4
#define GPS_VALID_SATELLITE_COUNT 0x800
#define GPS_VALID_SATELLITES_IN_VIEW 0x2000

/* gpsapi.h's GPS_POSITION, 344 bytes. */
struct gps_position {
	unsigned int version, size, valid_fields, flags;
	unsigned short utc_time[8];
	double latitude, longitude;
	float speed, heading;
	double magnetic_variation;
	float altitude_sea_level, altitude_ellipsoid;
	int fix_quality, fix_type, selection_type;
	float pdop, hdop, vdop;
	unsigned int satellite_count, satellites_used[12];
	unsigned int satellites_in_view, in_view_prns[12], in_view_elevation[12], in_view_azimuth[12], in_view_snr[12];
};

void *GPSOpenDevice(void *new_location_data, void *device_state_change, const char *name, int flags)
{
	return getenv("GPSAPI_POSITION") ? (void *)1 : NULL;
}

int GPSGetPosition(void *device, struct gps_position *pos, int maximum_age, int flags)
{
	const char *setting = getenv("GPSAPI_POSITION");
	if (!device || !setting || pos->size < sizeof(*pos))
		return 87; /* ERROR_INVALID_PARAMETER */
	memset((char *)pos + 8, 0, sizeof(*pos) - 8);
	if (sscanf(setting, "%lf,%lf,%u,%u", &pos->latitude, &pos->longitude, &pos->satellites_in_view, &pos->satellite_count) != 4)
		return 87;
	pos->valid_fields = GPS_VALID_LATITUDE | GPS_VALID_LONGITUDE | GPS_VALID_SATELLITE_COUNT | GPS_VALID_SATELLITES_IN_VIEW;
	pos->fix_quality = pos->satellite_count ? 1 : 0;                                 /* GPS */
	pos->fix_type = pos->satellite_count >= 4 ? 2 : pos->satellite_count ? 1 : 0;    /* 3D, 2D */
	return 0;
}

int GPSCloseDevice(void *device)
{
	return 0;
}
