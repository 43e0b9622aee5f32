/* Stand-in for MAPI32.DLL, the Simple MAPI library of the mail client (Outlook, Thunderbird)
 * that ObreTor's MAPIHandler calls: MAPISendMail opens the client's new-message window with the
 * files attached. No mail client is to be had here: the message is taken as sent and written to
 * the outbox folder that MAPI_OUTBOX names, as a folder <outbox>/message-<time>-<pid>-<n>/ with
 * message.txt ("Subject: ..." line, blank line, body) and a copy of each attachment under its
 * file name. Mono maps MAPI32.DLL to this library (ObreTor.exe.config <dllmap>). */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <sys/stat.h>

#define SUCCESS_SUCCESS 0
#define MAPI_E_FAILURE 2
#define MAPI_E_ATTACHMENT_NOT_FOUND 11
#define MAPI_E_ATTACHMENT_WRITE_FAILURE 13

/* Windows' ULONG and FLAGS are 32 bits; pointers are the platform's. */
typedef struct {
    uint32_t ulReserved, flFlags, nPosition;
    char *lpszPathName, *lpszFileName;
    void *lpFileType;
} MapiFileDesc;

typedef struct {
    uint32_t ulReserved;
    char *lpszSubject, *lpszNoteText, *lpszMessageType, *lpszDateReceived, *lpszConversationID;
    uint32_t flFlags;
    void *lpOriginator;
    uint32_t nRecipCount;
    void *lpRecips;
    uint32_t nFileCount;
    MapiFileDesc *lpFiles;
} MapiMessage;

static int copy_file(const char *from, const char *to)
{
    FILE *in = fopen(from, "rb"), *out;
    char buf[65536];
    size_t n;
    if (!in)
        return MAPI_E_ATTACHMENT_NOT_FOUND;
    out = fopen(to, "wb");
    if (!out) {
        fclose(in);
        return MAPI_E_ATTACHMENT_WRITE_FAILURE;
    }
    while ((n = fread(buf, 1, sizeof buf, in)) > 0)
        fwrite(buf, 1, n, out);
    fclose(in);
    return fclose(out) == 0 ? SUCCESS_SUCCESS : MAPI_E_ATTACHMENT_WRITE_FAILURE;
}

uint32_t MAPISendMail(uintptr_t session, uintptr_t uiParam, MapiMessage *message, uint32_t flags, uint32_t reserved)
{
    static int count;
    const char *outbox = getenv("MAPI_OUTBOX");
    char dir[4096], path[8192];
    FILE *text;
    uint32_t i;
    int rc;

    if (!outbox || !*outbox || !message)
        return MAPI_E_FAILURE;
    snprintf(dir, sizeof dir, "%s/message-%ld-%d-%d", outbox, (long)time(NULL), (int)getpid(), ++count);
    if (mkdir(outbox, 0777) != 0 && access(outbox, W_OK) != 0)
        return MAPI_E_FAILURE;
    if (mkdir(dir, 0777) != 0)
        return MAPI_E_FAILURE;
    for (i = 0; i < message->nFileCount; i++) {
        const MapiFileDesc *file = &message->lpFiles[i];
        char from[4096], given[4096], *name, *c;
        /* Paths and names come Windows-style: backslashes are read as slashes, the name is the last part. */
        snprintf(from, sizeof from, "%s", file->lpszPathName);
        for (c = from; *c; c++)
            if (*c == '\\')
                *c = '/';
        snprintf(given, sizeof given, "%s", file->lpszFileName && *file->lpszFileName ? file->lpszFileName : from);
        for (name = c = given; *c; c++)
            if (*c == '\\' || *c == '/')
                name = c + 1;
        snprintf(path, sizeof path, "%s/%s", dir, name);
        if ((rc = copy_file(from, path)) != SUCCESS_SUCCESS)
            return rc;
    }
    snprintf(path, sizeof path, "%s/message.txt", dir);
    if (!(text = fopen(path, "w")))
        return MAPI_E_FAILURE;
    fprintf(text, "Subject: %s\n\n%s", message->lpszSubject ? message->lpszSubject : "",
            message->lpszNoteText ? message->lpszNoteText : "");
    return fclose(text) == 0 ? SUCCESS_SUCCESS : MAPI_E_FAILURE;
}
