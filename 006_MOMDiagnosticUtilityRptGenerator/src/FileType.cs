
/*
 * Names six file categories: app server and media server, each plain, missing or orphan.
 */
namespace MOMDiagnosticUtilityRptGenerator
{
    enum FileType { AppServer = 0, AppServerMissing = 1, AppServerOrphan = 2, MediaServer = 3, MediaServerMissing = 4, MediaServerOrphan = 5 };
}
