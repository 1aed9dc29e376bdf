/*
 * Stand-in for coredll, the Windows CE system library: the two file attribute calls that
 * FileHelper makes through DllImport("coredll"), done on a Linux file. Read-only is the owner's
 * write permission; hidden, system and archive have no place in a file's mode, so they are kept
 * in an extended attribute, with the write permission bits that read-only took away.
 */
#include <sys/stat.h>
#include <sys/xattr.h>

#define FILE_ATTRIBUTE_READONLY		1
#define FILE_ATTRIBUTE_HIDDEN		2
#define FILE_ATTRIBUTE_SYSTEM		4
#define FILE_ATTRIBUTE_DIRECTORY	16
#define FILE_ATTRIBUTE_ARCHIVE		32
#define FILE_ATTRIBUTE_NORMAL		128
#define KEPT_ATTRIBUTES	(FILE_ATTRIBUTE_HIDDEN | FILE_ATTRIBUTE_SYSTEM | FILE_ATTRIBUTE_ARCHIVE)
#define WRITE_BITS		(S_IWUSR | S_IWGRP | S_IWOTH)

static const char XATTR_NAME[] = "user.coredll.attributes";

/* The kept attributes in the low bits, and the write bits that read-only took away from bit 16 on. */
static unsigned int readKept(const char *path)
{
	unsigned int kept = 0;
	if (getxattr(path, XATTR_NAME, &kept, sizeof kept) != sizeof kept)
		return 0;
	return kept;
}

unsigned int GetFileAttributes(const char *path)
{
	struct stat st;
	unsigned int attributes;

	if (stat(path, &st) != 0)
		return 0xFFFFFFFF;

	attributes = readKept(path) & KEPT_ATTRIBUTES;
	if (S_ISDIR(st.st_mode))
		attributes |= FILE_ATTRIBUTE_DIRECTORY;
	if ((st.st_mode & S_IWUSR) == 0)
		attributes |= FILE_ATTRIBUTE_READONLY;
	return attributes != 0 ? attributes : FILE_ATTRIBUTE_NORMAL;
}

int SetFileAttributes(const char *path, unsigned int attributes)
{
	struct stat st;
	unsigned int kept, takenAway;
	mode_t mode;

	if (stat(path, &st) != 0)
		return 0;

	mode = st.st_mode & 07777;
	takenAway = (readKept(path) >> 16) & WRITE_BITS;
	if (attributes & FILE_ATTRIBUTE_READONLY)
	{
		if (mode & WRITE_BITS)
			takenAway = mode & WRITE_BITS;
		mode &= ~WRITE_BITS;
	}
	else
	{
		mode |= takenAway != 0 ? takenAway : S_IWUSR;
		takenAway = 0;
	}
	if (chmod(path, mode) != 0)
		return 0;

	kept = (attributes & KEPT_ATTRIBUTES) | (takenAway << 16);
	if (setxattr(path, XATTR_NAME, &kept, sizeof kept, 0) != 0 && kept != 0)
		return 0;
	return 1;
}
