# Stand-in movie for the Flash Player stand-in in stubs/: one FSCommand a line, "command args".
drag center
