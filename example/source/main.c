#include "board.h"
#include <stdio.h>

int main(void)
{
    board_init();
    return 0;
}
