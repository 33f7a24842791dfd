/*
 * Names error conditions for installer, parameter and request handling; members have no explicit
 * values, so each takes its position from zero and reordering them renumbers them.
 */
namespace com.pelvevel.biz.commands
{
    public enum CommandErrorCodes
    {
        E_RS_INVALID_INSTALLER,
        E_RS_INVALID_MSI,
        E_RS_INVALID_INSTALLER_PATH,
        E_RS_INSTALLER_PATH_NOT_FOUND,
        E_RS_INSTALLER_CRED_ERR,
        E_RS_INSTALLER_DOWNLOAD_FAILURE,
        E_RS_32BIT_MSI,
        E_RS_64BIT_MSI,
        E_RS_FAILED_MD5,
        E_RS_PARAM_NOTPROVIDED,
        E_RS_INVALID_INSTALL_PARAM,
        E_RS_PARAM_INVALID,
        E_RS_INVALID_REQUEST,
        E_RS_INVALID_PARAM_OFFLINE_MODE,
        E_RS_INVALID_CACHEDIR
    }
}
