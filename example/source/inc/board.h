#include "safety.h"
void board_init(void);
