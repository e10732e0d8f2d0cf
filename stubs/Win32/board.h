/* Stand-in for the scanner's USB board: shared state of board.c, stream.c and winusb.c. */
#include <stdint.h>

struct board { uint32_t emb[256]; uint16_t xil[256]; uint16_t spi[256]; };
extern struct board Board;

int board_present(void);
int board_control(int type, int req, int value, int index, uint8_t *buf, int len);
void scene_reset(void);
void scene_line(const char *line);
void stream_go(uint32_t mode);
int stream_read(uint8_t *buf, int len);
double board_ms(void);
int drive_read(int reg, uint16_t *v);
int drive_write(int reg, uint16_t v);
uint32_t drive_encoder(int c, double t);
double drive_position(int c, double t);
