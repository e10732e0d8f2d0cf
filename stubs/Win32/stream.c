/* Stand-in for the scanner board's data stream on endpoint 0x82 (see board.c). */
#include <string.h>
#include <stdint.h>
#include "board.h"

static uint32_t go;

void scene_reset(void) { go = 0; }
void scene_line(const char *line) { }
void stream_go(uint32_t mode) { go = mode; }

/* Nothing streams until isoGO starts it. */
int stream_read(uint8_t *buf, int len)
{
    if (!go) return -1;
    memset(buf, 0, len);
    return len;
}
