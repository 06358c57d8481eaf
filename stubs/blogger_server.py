#!/usr/bin/env python3
# Stand-in for a weblog host that speaks the Blogger API (XML-RPC, Blogger 1.0 methods), which the
# program's BloggerApi plop posts to. It serves one blog (id "1") for one account, checks that an
# appkey is sent and the login, and keeps posts and templates in a JSON file.
#
#   python3 stubs/blogger_server.py --port 8090 --user me --password secret --data blog.json
#
# A plop points at it with the endpoint URL http://127.0.0.1:8090/ (blog id 1, or empty).
import argparse
import datetime
import json
import os
from xmlrpc.server import SimpleXMLRPCServer, SimpleXMLRPCRequestHandler
from xmlrpc.client import Fault

BLOG_ID = "1"

parser = argparse.ArgumentParser(description="Blogger API stand-in")
parser.add_argument("--port", type=int, default=8090)
parser.add_argument("--user", default="user")
parser.add_argument("--password", default="password")
parser.add_argument("--data", default="blogger_data.json")
args = parser.parse_args()

def load():
    if os.path.exists(args.data):
        with open(args.data, encoding="utf-8") as f:
            return json.load(f)
    return {"nextId": 1, "posts": {}, "templates": {"main": "", "archiveIndex": ""}}


def save(store):
    tmp = args.data + ".tmp"
    with open(tmp, "w", encoding="utf-8") as f:
        json.dump(store, f, indent=1)
    os.replace(tmp, args.data)


def check(appkey, user, password):
    if not appkey:
        raise Fault(1, "No appkey given")
    if user != args.user or password != args.password:
        raise Fault(2, "Invalid login")


def check_blog(blogid):
    if str(blogid) not in ("", BLOG_ID):
        raise Fault(3, "No such blog: %s" % blogid)


def post_struct(postid, p):
    return {"postid": postid, "userid": p["userid"], "content": p["content"],
            "dateCreated": datetime.datetime.strptime(p["dateCreated"], "%Y%m%dT%H:%M:%S")}


def new_post(appkey, blogid, user, password, content, publish):
    check(appkey, user, password)
    check_blog(blogid)
    store = load()
    postid = str(store["nextId"])
    store["nextId"] += 1
    store["posts"][postid] = {"content": content, "userid": user, "published": bool(publish),
                              "dateCreated": datetime.datetime.now().strftime("%Y%m%dT%H:%M:%S")}
    save(store)
    return postid


def edit_post(appkey, postid, user, password, content, publish):
    check(appkey, user, password)
    store = load()
    p = store["posts"].get(str(postid))
    if p is None:
        raise Fault(4, "No such post: %s" % postid)
    p["content"] = content
    p["published"] = bool(publish)
    save(store)
    return True


def delete_post(appkey, postid, user, password, publish):
    check(appkey, user, password)
    store = load()
    if store["posts"].pop(str(postid), None) is None:
        raise Fault(4, "No such post: %s" % postid)
    save(store)
    return True


def get_recent_posts(appkey, blogid, user, password, number):
    check(appkey, user, password)
    check_blog(blogid)
    store = load()
    ids = sorted(store["posts"], key=int, reverse=True)[:max(0, int(number))]
    return [post_struct(i, store["posts"][i]) for i in ids]


def get_post(appkey, postid, user, password):
    check(appkey, user, password)
    p = load()["posts"].get(str(postid))
    if p is None:
        raise Fault(4, "No such post: %s" % postid)
    return post_struct(str(postid), p)


def get_template(appkey, blogid, user, password, template_type):
    check(appkey, user, password)
    check_blog(blogid)
    return load()["templates"].get(template_type, "")


def set_template(appkey, blogid, user, password, template, template_type):
    check(appkey, user, password)
    check_blog(blogid)
    store = load()
    store["templates"][template_type] = template
    save(store)
    return True


def get_users_blogs(appkey, user, password):
    check(appkey, user, password)
    return [{"blogid": BLOG_ID, "blogName": "Stand-in blog", "url": "http://127.0.0.1:%d/" % args.port}]


class Handler(SimpleXMLRPCRequestHandler):
    rpc_paths = ()  # any path


server = SimpleXMLRPCServer(("127.0.0.1", args.port), requestHandler=Handler, logRequests=False, allow_none=False)
server.register_function(new_post, "blogger.newPost")
server.register_function(edit_post, "blogger.editPost")
server.register_function(delete_post, "blogger.deletePost")
server.register_function(get_recent_posts, "blogger.getRecentPosts")
server.register_function(get_post, "blogger.getPost")
server.register_function(get_template, "blogger.getTemplate")
server.register_function(set_template, "blogger.setTemplate")
server.register_function(get_users_blogs, "blogger.getUsersBlogs")
print("Blogger API stand-in on http://127.0.0.1:%d/ (user %s), data %s" % (args.port, args.user, args.data), flush=True)
server.serve_forever()
