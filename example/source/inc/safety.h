/** @defgroup SAFETY CLASS_B safety routines */
void safety_check(void);
