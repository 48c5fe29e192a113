#include "board.h"
    .global reset
reset:
    b main
