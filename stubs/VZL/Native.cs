/*
 * Stand-in for the C++ runtime and boost types that appear only in the signatures of Module's
 * native functions. Those functions cannot run on this host, so the types are empty.
 */
namespace std
{
    public struct g { }
    public struct av { }
    public struct cz { }
    public struct cj
    {
        public struct iterator { }
        public struct const_iterator { }
    }
    public struct _Nonscalar_ptr_iterator_tag { }
    public struct x { public struct sentry { } }
    public struct w { public struct sentry { } }
    public struct y { public struct sentry { } }
    public struct z { public struct sentry { } }
    public struct ag { }
    public struct ae { }
    public struct ck { }
    public struct locale
    {
        public struct facet { }
        public struct id { }
    }
    public struct ios_base { }
    public struct bb { }
    public struct ba { }
    public struct f { }
    public struct d { }
    public struct cq { }
    public struct _Lockit { }
    public struct da { }
    public struct u { }
    public struct q { }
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
    public struct bz { }
    public struct bad_weak_ptr { }
}

public struct exception { }
public struct bad_cast { }
public struct _s__ThrowInfo { }
