/* Stand-in for the native scene-file library BWPointFile80 that Brimeto.Native calls for .tzs
   files: it keeps the scene's grid of points in memory and writes it as text on close. The file
   holds the line "TZS <columns> <rows> <range max> <meters 0|1> <by column 0|1>", then one line
   "x y z intensity" per point, column by column, rows in order (points never put are zeros). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { double x, y, z; unsigned short intensity; } IntensityPoint;

static char scene_file[4096];
static int scene_width, scene_height, scene_meter, scene_bycolumn;
static double scene_range;
static IntensityPoint *scene;

int BWPAPI_CreateScene(const char *file, int width, int height, double rangeMax, int byMeter, int byColumn)
{
	if (file == NULL || width <= 0 || height <= 0 || strlen(file) >= sizeof scene_file)
		return 0;
	free(scene);
	scene = calloc((size_t)width * height, sizeof *scene);
	if (scene == NULL)
		return 0;
	strcpy(scene_file, file);
	scene_width = width;
	scene_height = height;
	scene_range = rangeMax;
	scene_meter = byMeter != 0;
	scene_bycolumn = byColumn != 0;
	return 1;
}

int BWPAPI_PutColumn(int column, const IntensityPoint *points)
{
	if (scene == NULL || points == NULL || column < 0 || column >= scene_width)
		return 0;
	memcpy(scene + (size_t)column * scene_height, points, (size_t)scene_height * sizeof *points);
	return 1;
}

int BWPAPI_CloseNewScene(void)
{
	FILE *f;
	long i, n = (long)scene_width * scene_height;
	if (scene == NULL)
		return 0;
	f = fopen(scene_file, "w");
	if (f != NULL) {
		fprintf(f, "TZS %d %d %g %d %d\n", scene_width, scene_height, scene_range, scene_meter, scene_bycolumn);
		for (i = 0; i < n; i++)
			fprintf(f, "%.6f %.6f %.6f %u\n", scene[i].x, scene[i].y, scene[i].z, scene[i].intensity);
		fclose(f);
	}
	free(scene);
	scene = NULL;
	return f != NULL;
}
