/* Stand-in for macOS's ApplicationServices framework
 * (/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices): only the shared file list calls and
 * constants the program uses for its login item. The session login items list accepts the item the program inserts;
 * this host has no list to read back, so it gives no snapshot. */
#include <stddef.h>

static const char session_login_items[] = "SessionLoginItems";
static const char item_last[] = "ItemLast";
const void *kLSSharedFileListSessionLoginItems = session_login_items;
const void *kLSSharedFileListItemLast = item_last;

static const void *login_item; /* the URL of the item inserted last */

void *LSSharedFileListCreate(const void *allocator, const void *listType, const void *options)
{
	return listType == session_login_items ? (void *)session_login_items : NULL;
}

void *LSSharedFileListInsertItemURL(void *list, const void *after, const void *name, const void *icon, const void *url,
	const void *propertiesToSet, const void *propertiesToClear)
{
	if (list != session_login_items || !url)
		return NULL;
	login_item = url;
	return &login_item;
}

void *LSSharedFileListCopySnapshot(void *list, void *seed) { return NULL; }
void *LSSharedFileListItemRemove(void *list, void *item) { return NULL; }
void CFRelease(const void *cf) { }
