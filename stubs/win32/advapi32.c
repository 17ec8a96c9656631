/*
 * Stand-in for Windows' advapi32.dll, not the real thing: the functions that
 * RenvaRel.Framework.Win32 calls, built into libadvapi32.so for Mono.
 * A failed call returns FALSE (0) with the Win32 error code in errno.
 * LogonUser checks the accounts in the file named by WIN32_ACCOUNTS, one a line:
 * DOMAIN\user, a space, then the rest of the line as the password.
 * InitiateSystemShutdownEx shuts nothing down: it appends a line to the file named
 * by WIN32_SHUTDOWN_LOG, or to standard error when that is unset.
 */
#include <ctype.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INVALID_COMPUTERNAME 1210
#define ERROR_NO_LOGON_SERVERS 1311
#define ERROR_NO_SUCH_PRIVILEGE 1313
#define ERROR_PRIVILEGE_NOT_HELD 1314
#define ERROR_LOGON_FAILURE 1326
#define SE_PRIVILEGE_ENABLED 2
#define SE_TCB_LUID 7
#define SE_SHUTDOWN_LUID 19
#define TOKEN_HANDLE 1

typedef struct { int32_t LowPart, HighPart; } LUID;
typedef struct { int32_t PrivilegeCount; struct { LUID Luid; int32_t Attributes; } Privileges[]; } TOKEN_PRIVILEGES;

/* The privileges enabled for the process, one bit a LUID. */
static uint64_t enabled;

static int fail(int code)
{
	errno = code;
	return 0;
}

int OpenProcessToken(intptr_t process, uint32_t access, intptr_t *token)
{
	if (process != -1)
		return fail(ERROR_INVALID_HANDLE);
	*token = TOKEN_HANDLE;
	return 1;
}

int LookupPrivilegeValue(const char *system, const char *name, LUID *luid)
{
	if (strcmp(name, "SeTcbPrivilege") == 0)
		luid->LowPart = SE_TCB_LUID;
	else if (strcmp(name, "SeShutdownPrivilege") == 0)
		luid->LowPart = SE_SHUTDOWN_LUID;
	else
		return fail(ERROR_NO_SUCH_PRIVILEGE);
	luid->HighPart = 0;
	return 1;
}

int AdjustTokenPrivileges(intptr_t token, int disableAll, TOKEN_PRIVILEGES *state, int32_t length, int32_t previous, int32_t returnLength)
{
	for (int i = 0; i < state->PrivilegeCount; i++)
		if (state->Privileges[i].Attributes & SE_PRIVILEGE_ENABLED)
			enabled |= 1ULL << (state->Privileges[i].Luid.LowPart & 63);
	return 1;
}

int LogonUser(const char *user, const char *domain, const char *password, int32_t type, int32_t provider, intptr_t *token)
{
	if (user == NULL || password == NULL)
		return fail(ERROR_INVALID_PARAMETER);
	const char *path = getenv("WIN32_ACCOUNTS");
	FILE *file = path ? fopen(path, "r") : NULL;
	if (file == NULL)
		return fail(ERROR_NO_LOGON_SERVERS);
	char line[1024];
	int found = 0;
	while (!found && fgets(line, sizeof line, file)) {
		line[strcspn(line, "\r\n")] = '\0';
		char *slash = strchr(line, '\\');
		char *space = slash ? strchr(slash, ' ') : NULL;
		if (space == NULL)
			continue;
		*slash = *space = '\0';
		found = strcasecmp(line, domain ? domain : "") == 0 && strcasecmp(slash + 1, user) == 0
			&& strcmp(space + 1, password) == 0;
	}
	fclose(file);
	if (!found)
		return fail(ERROR_LOGON_FAILURE);
	*token = TOKEN_HANDLE;
	return 1;
}

int InitiateSystemShutdownEx(const char *machine, const char *message, uint32_t timeout, int force, int reboot, uint32_t reason)
{
	if (!(enabled & 1ULL << SE_SHUTDOWN_LUID))
		return fail(ERROR_PRIVILEGE_NOT_HELD);
	const char *name = machine ? machine : "";
	if (strncmp(name, "\\\\", 2) == 0)
		name += 2;
	for (const char *c = name; *c; c++)
		if (!isalnum((unsigned char)*c) && !strchr("-_.", *c))
			return fail(ERROR_INVALID_COMPUTERNAME);
	const char *path = getenv("WIN32_SHUTDOWN_LOG");
	FILE *log = path ? fopen(path, "a") : stderr;
	if (log == NULL)
		return fail(errno);
	fprintf(log, "%s %s timeout=%u forced=%s reason=%x\n", *name ? name : "(local)", reboot ? "reboot" : "shutdown", timeout, force ? "yes" : "no", reason);
	if (log != stderr)
		fclose(log);
	return 1;
}
