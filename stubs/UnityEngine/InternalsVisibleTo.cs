// Stand-in for the Unity player's access to engine internals: the host (stubs/Player) walks the live objects.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo( "Player" )]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo( "Tests" )]
