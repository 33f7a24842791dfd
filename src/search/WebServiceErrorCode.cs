namespace com.pelvevel.biz.search
{
    public enum WebServiceErrorCode
    {
        CV_OBJ_INV,
        CV_OBJ_NULL_OR_EMPTY,
        IA_SOLR_SERVER_INIT_FAILED,
        IA_NO_CLIENTS_ASSOC,
        IA_SOLR_SERVER_SERVER_TIMED_OUT,
        IA_NOT_SUPPORTED,
        CV_OBJ_OP_TIMED_OUT,
        CV_OBJ_NOT_FOUND,
        CV_OBJ_OP_FAILED,
        IA_INVALID_INPUT
    }
}
