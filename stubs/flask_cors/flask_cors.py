# Stand-in for the Python package flask-cors (not installed on this machine, and PyPI is not reached):
# moto_server only calls CORS(app) to add CORS headers, which the tests don't need. Used by putting this
# folder on PYTHONPATH when starting moto_server.
def CORS(app=None, *args, **kwargs):
    return app
