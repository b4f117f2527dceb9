/*
 * Stand-in for the C++ runtime and boost types that appear only in the signatures of Module's
 * native functions. Those functions cannot run on this host, so the types are empty.
 */
namespace std
{
    public struct @string { }
    public struct wstring { }
    public struct allocator { }
    public struct vector
    {
        public struct iterator { }
        public struct const_iterator { }
    }
    public struct _Nonscalar_ptr_iterator_tag { }
    public struct ostream { public struct sentry { } }
    public struct wostream { public struct sentry { } }
    public struct istream { public struct sentry { } }
    public struct wistream { public struct sentry { } }
    public struct wstreambuf { }
    public struct streambuf { }
    public struct auto_ptr { }
    public struct locale
    {
        public struct facet { }
        public struct id { }
    }
    public struct ios_base { }
    public struct wios { }
    public struct ios { }
    public struct f { }
    public struct d { }
    public struct stringstream { }
    public struct _Lockit { }
    public struct _Vector_val { }
    public struct ctype_wchar { }
    public struct ctype_char { }
    public struct logic_error { }
}

namespace boost
{
    namespace detail
    {
        public struct sp_counted_base { }
        public struct shared_count { }
        public struct weak_count { }
    }
    public struct shared_ptr { }
    public struct bad_weak_ptr { }
}

public struct exception { }
public struct bad_cast { }
public struct _s__ThrowInfo { }
